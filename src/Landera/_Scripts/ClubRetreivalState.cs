/// <summary>
/// Declares four states, NotStarted through Failed, valued 0 to 3 in order.
/// </summary>
public enum ClubRetreivalState
{
    NotStarted,
    Fetching,
    Ready,
    Failed,
}
