public enum BoardTileStates
{
    Unavailable,
    Available,
}
