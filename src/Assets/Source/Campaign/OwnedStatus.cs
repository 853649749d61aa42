// The order is the champ lists' order (LobbyPage and CampaignLobbyPopup sort with CompareTo)
public enum OwnedStatus
{
    Owned,
    OwnedD,
    FreeRotation,
    Rented = FreeRotation, // the lobby's name for a champ played for free this period (User.GetOwnedStatus gives FreeRotation)
    UnOwned,
}
