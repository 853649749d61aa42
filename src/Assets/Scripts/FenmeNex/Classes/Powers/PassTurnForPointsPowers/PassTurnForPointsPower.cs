/*
 * Power carrying a points value read from the "Points" key, or zero when the key is absent. Each
 * activation clears the selected rack tile and binds every step to this power and the power
 * number.
 */
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;

public class PassTurnForPointsPower : ChampPower
{
    [HideInInspector]
    public UIRackTile selectedRackTile;

    private int points;
    public int Points
    {
        get { return points; }
    }

    public override void LoadInfo(JSONObject infoObj)
    {
        // Load data
        base.LoadInfo(infoObj);

        if (infoObj["Points"] != null)
            points = infoObj["Points"].AsInt;
        else
            points = 0;
    }

    public override void ActivatePower(int powerNumber)
    {
        selectedRackTile = null;

        for (int i = 0; i < powerSteps.Count; i++)
        {
            powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }
}
