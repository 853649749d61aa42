using System.Collections.Generic;

// What a proposed NormalMove amounts to: its status, points, primary word and the words it forms.
public struct MoveSummary
{
    public bool noMove;
    public bool isLegalMove;
    public int points;
    public string primaryWord;
    public MoveStatus moveStatus;
    public int headRow;
    public int headColumn;
    public int footRow;
    public int footColumn;
    public List<string> incorrectWords;
    public List<WordSummary> words;
    public List<SpecialBoardTileType> playedBoardTiles;
}
