// The order is the champ lists' order (LobbyPage and CampaignLobbyPopup sort with CompareTo)
public enum OwnedStatus
{
    Owned,
    OwnedD,
    Rented,
    FreeRotation,
    UnOwned,
}
