/// <summary>
/// Moments of the game at which a triggered passive can act.
/// </summary>
public enum TriggerTime
{
    TurnStart,
}
