public enum GameSummaryState
{
    ActiveCampaign,
    EndedNeverEverSeen,
    EndedSeen,
    EndedUnseen,
    FinishedCampaign,
    NoUserSummary,
    PendingMatchmaking,
    PendingMatchmakingPendingYourMove,
    Rejected,
    TheirMove,
    TheirMoveUnseen,
    TheyRejected,
    TheyRejectedUnseen,
    UnknownGameState,
    YourMove,
}
