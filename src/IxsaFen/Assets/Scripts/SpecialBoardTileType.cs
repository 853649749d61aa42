public enum SpecialBoardTileType
{
    None = 0, // a plain square: Game fills a new board with the default value
    CN,
    TW,
    TL,
    DW,
    DL,
    x4W,
    x4L,
    x5W,
    x5L,
    MR,
    // other names for the plain square
    NO = None,
    NORMAL = None,
}
