/*
 * Adds one point to any letter being placed on a special tile whose type is neither NO nor CN.
 */
using UnityEngine;

public class PassiveBonusBonus : PassivePower
{
    public override int GetPointsForLetter(string letter, int basePoints,
        bool isBeingPlaced, SpecialBoardTileType tileType)
    {
        if (tileType != SpecialBoardTileType.NO && tileType != SpecialBoardTileType.CN && isBeingPlaced)
            return basePoints + 1;
        return basePoints;
    }
}
