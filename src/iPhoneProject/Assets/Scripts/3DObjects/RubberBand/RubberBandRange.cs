/*
 * Reads an optional inclusive min and max from JSON, together with a rack count and a rack index,
 * and tells whether a differential lies within them.
 */
using UnityEngine;

public struct RubberBandRange
{
    // Min and max are inclusive
    bool hasMinRange ; // if hasMin is false, there is no lower bound
    int minRange;
    bool hasMaxRange;
    int maxRange;

    public int numberOfRacks;
    public int indexOfRack;

    public void InitWithJSONOject(SimpleJSON.JSONObject obj)
    {
        hasMinRange = obj["Min"] != null;
        if(hasMinRange)
            minRange = obj["Min"];

        hasMaxRange = obj["Max"] != null;
        if(hasMaxRange)
            maxRange = obj["Max"];

        numberOfRacks = obj["NumRacks"];
        indexOfRack = obj["RackIndex"];
    }

    /// <summary>
    /// With Min 2 and no Max, a differential of 1 gives false and 5 gives true. With neither bound
    /// set, every value gives true.
    /// </summary>
    public bool DoesApply(int differential)
    {
        if(hasMinRange && differential < minRange)
            return false;
        if(hasMaxRange && differential > maxRange)
            return false;

        return true;
    }
}
