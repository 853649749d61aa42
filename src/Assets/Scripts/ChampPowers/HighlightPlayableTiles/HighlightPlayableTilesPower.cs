/*
 * Configures the highlight-playable-tiles power. It reads the tile types that its step passes into
 * the move and binds every step to this power before the base class starts them.
 */
using UnityEngine;
using SimpleJSON;

public class HighlightPlayableTilesPower : ChampPower 
{
	public string tileTypes;			// comma-separated list of tile types (e.g. "W,L")

    public HighlightPlayableTilesPower()
    {
    }

    public string TileTypes
	{
		get { return tileTypes; }
	}
	
	public override void LoadInfo(JSONObject infoObj)
	{
        base.LoadInfo(infoObj);

		tileTypes = infoObj["TileTypes"];
	}
	
	public override void ActivatePower(int powerNumber) 
	{
		for (int i = 0; i < powerSteps.Count; i++) 
		{
			powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
		}
		
		base.ActivatePower(powerNumber);
	}
}
