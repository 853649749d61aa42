using System.Collections.Generic;

// A word formed by a NormalMove, with which of its letters the move placed.
public struct WordSummary
{
    public string word;
    public List<bool> placedMask;
}
