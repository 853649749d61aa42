// A bonus square of a board config (row and column count from 1).
public struct SpecialBoardTile
{
    public int row;
    public int column;
    public SpecialBoardTileType tileType;
}
