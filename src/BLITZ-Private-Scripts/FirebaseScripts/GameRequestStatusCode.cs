// Parsed by name from the game server's error messages
public enum GameRequestStatusCode
{
    UnknownCode,
    NotMatchmakingGame,
    UnableToGetLockFailure,
}
