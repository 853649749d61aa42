// How the tiles of a NormalMove lie: in one row or column (rowCol), from placeMin to placeMax.
public struct PlacementSummary
{
    public bool isLinear;
    public bool isRow;
    public int rowCol;
    public int placeMin;
    public int placeMax;
}
