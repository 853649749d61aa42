/// <summary>
/// A slot objective's state, saved as its int, so order matters.
/// </summary>
public enum ObjectiveStatus
{
    NotStarted,
    InProgress,
    Accomplished,
    Collected,
    Hidden,
}
