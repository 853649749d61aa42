/*
 * Swap expert that adds a bonus of one less than the word count, so three words give 2.
 */
using UnityEngine;

public class WordsAplenty : PassiveSwapExpert
{
    public override int BonusPointsForNumberOfWords(int numberOfWords)
    {
        return numberOfWords > 0 ? numberOfWords - 1 : 0;
    }
}
