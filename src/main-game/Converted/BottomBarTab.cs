/// <summary>
/// Bottom bar pages; ShopPage passes ShopPage to BottomTabBar.Init when shown.
/// </summary>
public enum BottomBarTab
{
    ClubPage,
    FriendsPage,
    GamesPage,
    ObjectivesPage,
    ShopPage,
}
