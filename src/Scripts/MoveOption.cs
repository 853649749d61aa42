using System.Collections.Generic;

// A move the WordFinder found: the whole word along range (board letters included, letters played from a blank
// in upper case), its points, and which of its letters (indexes into word and range.Coordinates) it places.
public struct MoveOption
{
    public WordRange range;
    public string word;
    public int points;
    public bool isBingo;
    public List<int> placedIndexes;
    public int crosswordCount;

    public MoveOption(WordRange _range, string _word, int _points, bool _isBingo, List<int> _placedIndexes, int _crosswordCount)
    {
        range = _range;
        word = _word;
        points = _points;
        isBingo = _isBingo;
        placedIndexes = _placedIndexes;
        crosswordCount = _crosswordCount;
    }

    // Sorts the highest scoring option first.
    public static int CompareScore(MoveOption a, MoveOption b)
    {
        return b.points.CompareTo(a.points);
    }
}
