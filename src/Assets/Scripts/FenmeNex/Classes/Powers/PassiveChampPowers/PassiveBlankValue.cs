using UnityEngine;

public class PassiveBlankValue : PassivePower
{
    public override int GetPointsForLetter(string letter, int basePoints,
        bool isBeingPlaced, SpecialBoardTileType tileType)
    {
        if (letter != null && letter.ToUpper() == letter)
            return GameManager.Instance.designInformation.GetLetterScore(letter.ToLower());
        return basePoints;
    }
}
