/*
 * Base passive power. LoadInfo reads the name and description from JSON. The default hooks leave
 * letter points unchanged, report no swap expertise and give no word-count bonus; subclasses
 * override these.
 */
using UnityEngine;
using SimpleJSON;

public class PassivePower : MonoBehaviour
{
    public string powerName;
    public string powerDesc;

    public void LoadInfo(JSONObject _obj)
    {
        powerName = _obj["PowerName"];
        powerDesc = _obj["Desc"];
    }

    public virtual int GetPointsForLetter(string letter, int basePoints,
        bool isBeingPlaced, SpecialBoardTileType tileType)
    {
        return basePoints;
    }

    public virtual bool IsSwapExpert()
    {
        return false;
    }

    public virtual int BonusPointsForNumberOfWords(int numberOfWords)
    {
        return 0;
    }
}
