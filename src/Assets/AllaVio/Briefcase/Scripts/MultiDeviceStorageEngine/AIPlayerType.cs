/// <summary>
/// Kinds of AI player; AIPlayerManager creates the tutorial's bot as AlwaysNull.
/// </summary>
public enum AIPlayerType
{
    BotMove,
    BestMove,
    AlwaysPass,
    AlwaysNull,
}
