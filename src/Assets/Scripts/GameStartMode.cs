/// <summary>
/// How a game was begun: matchmaking, club member, rematch, campaign or tutorial.
/// </summary>
public enum GameStartMode
{
    Unknown,
    SmartMatch,
    SomeoneNew,
    ClubMember,
    Rematch,
    Campaign,
    Tutorial,
}
