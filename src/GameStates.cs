public enum GameStates
{
    ErrorState,
    Login,
    DownloadGames,
    Menu,
    InGame,
    // other names for InGame: their callers pass InGameState's parameters, and StateMachine registers InGame only
    Game = InGame,
    OnlineGameView = InGame,
    Solo = InGame,
    TookTurn = InGame,
}
