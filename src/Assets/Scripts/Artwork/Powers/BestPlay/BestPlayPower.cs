/*
 * Holds the settings a best-play power reads from its JSON config, then passes itself and the
 * activation number to each of its steps before the base activation runs. The steps cast their
 * power back to this type to read the tile count, the hint-only and good-play flags and the
 * percentile.
 */
using UnityEngine;
using SimpleJSON;

public class BestPlayPower : ChampPower
{

    private int tileCount;
    private bool hintLocationOnly;
    private bool goodPlay;
    private float topPercentile;

    public int TileCount
    {
        get { return this.tileCount; }
    }

    public bool HintLocationOnly
    {
        get { return this.hintLocationOnly; }
    }

    public bool GoodPlay
    {
        get { return this.goodPlay; }
    }

    public float TopPercentile
    {
        get { return this.topPercentile; }
    }

    public override void LoadInfo(SimpleJSON.JSONObject   infoObj)
    {
        base.LoadInfo(infoObj);
        
        this.tileCount = infoObj["TileCount"].AsInt;
        // Both flags are stored as integers: any positive value counts as true, and zero or a
        // negative value counts as false.
        this.hintLocationOnly = infoObj["HintOnly"].AsInt > 0;
        this.goodPlay = infoObj["GoodPlay"].AsInt > 0;

        if (infoObj["TopPercentile"] != null)
        {
            this.topPercentile = infoObj["TopPercentile"].AsFloat;
        }
        else
        {
            // default of 20, 20%
            this.topPercentile = 0.2f;
        }
    }

    public override void ActivatePower(int powerNumber)
    {
        // BestPlayStep reads both champPower and powerNumber when it is entered, so each step gets
        // them here before the base call.
        for (int i = 0; i < this.powerSteps.Count; ++i)
        {
            this.powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }

}
