/*
 * Adds one point to a lowercase "a" while it is being placed; the match is case-sensitive.
 */
using UnityEngine;

public class PassiveALetter : PassivePower
{
    public override int GetPointsForLetter(string letter, int basePoints,
        bool isBeingPlaced, SpecialBoardTileType tileType)
    {
        if (isBeingPlaced && letter == "a")
            return basePoints + 1;
        return basePoints;
    }
}
