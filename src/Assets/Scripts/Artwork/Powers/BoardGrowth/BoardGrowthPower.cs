/*
 * Reads a tile count and a tile-type string from its config, and passes itself and the activation
 * number to each step before the base activation.
 */
using UnityEngine;

public class BoardGrowthPower : ChampPower
{
    private int numberOfTiles;
    private string tileTypes;

    public int NumberOfTiles { get { return this.numberOfTiles; } }
    public string TileTypes { get { return this.tileTypes; } }

    public override void ActivatePower(int powerNumber)
    {
        for (int i = 0; i < this.powerSteps.Count; ++i)
        {
            this.powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }

    public override void LoadInfo(SimpleJSON.JSONObject infoObj)
    {
        base.LoadInfo(infoObj);
        // If NumberOfTiles is missing, the count falls back to 1; TileTypes has no default and is
        // taken as given.
        if (infoObj["NumberOfTiles"] != null)
        {
            this.numberOfTiles = infoObj["NumberOfTiles"];
        }
        else
        {
            this.numberOfTiles = 1;
        }
        this.tileTypes = infoObj["TileTypes"];
    }
}
