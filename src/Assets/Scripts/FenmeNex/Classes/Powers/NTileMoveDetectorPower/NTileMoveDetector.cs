/*
 * Power whose settings come from its info JSON. LoadInfo reads the tile count, moves count and
 * show-letters flag, and the getters expose them read-only. Activation only binds each step to
 * this power and the power number.
 */
using UnityEngine;
using SimpleJSON;

public class NTileMoveDetector : ChampPower
{
    // Inspector variables

    // Public variables

    // Private variables
    private int tileCount;
    private int movesCount;
    private bool showLetters;

    // Getters
    public int TileCount { get { return tileCount; } }
    public int MovesCount { get { return movesCount; } }
    public bool ShowLetters { get { return showLetters; } }

    // Inherited methods
    public override void ActivatePower(int powerNumber)
    {
        for (int i = 0; i < powerSteps.Count; i++)
        {
            powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }

    public override void LoadInfo(JSONObject infoObj)
    {
        base.LoadInfo(infoObj);
        tileCount = infoObj["TileCount"];
        movesCount = infoObj["MovesCount"];
        showLetters = infoObj["ShowLetters"];
    }
}
