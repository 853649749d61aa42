/// <summary>
/// Values index UIManager's menuPages and menuPagesNames, and their order sets slide direction.
/// </summary>
public enum MenuPages
{
    None = 0, // UIManager's activePageType before any page is shown
    InitialLoginPage,
    MainPage,
    LobbyPage,
    InGamePage,
    UserChatPage,
    ShopPage,
    ObjectiveListPage,
    LettersCollectionPage,
    ClubPage,
    FriendsPage,
    CampaignPage,
    ProfilePage,
    LoginPage,
    CreateAccountEmailPage,
}
