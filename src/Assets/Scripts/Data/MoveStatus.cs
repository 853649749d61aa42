/// <summary>
/// Whether a proposed move is legal, or why it was rejected.
/// </summary>
public enum MoveStatus
{
    LegalMove,
    NoTilesOnBoard,
    FirstMoveOneTile,
    InvalidPositions,
    TilesNotInLine,
    SpaceBetweenTiles,
    NotLegalWords,
    FirstMoveNotCoveringStar,
    NotAdjacentToPlayedTiles,
}
