/// <summary>
/// Declares ten named list states, valued 0 to 9 in declared order.
/// </summary>
public enum MainPageListState
{
    BlackHole,
    Campaign,
    EndedGames,
    Error,
    PendingSmartmatch,
    SeeWhoWon,
    TheirMove,
    UnknownListState,
    Waiting,
    YourMove,
}
