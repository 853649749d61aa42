/*
 * Configures a power that acts on special board tiles. It loads the tile types to act on, the
 * prompt text and an optional destination tile type, and binds every step to this power before
 * activation.
 */
using UnityEngine;

using SimpleJSON;

public class DoubleTriple : ChampPower 
{
	public string tileTypes;			// comma-separated list of tile types (e.g. "W,L")
	public string selectTileText;
	public bool hasDestinationType;
	public SpecialBoardTileType destinationType;

    public DoubleTriple()
    {
	}

	public string TileTypes
	{
		get { return tileTypes; }
	}

	public string SelectTileText
	{
		get { return selectTileText; }
	}

	public bool HasDestinationType
	{
		get { return hasDestinationType; }
	}

	public SpecialBoardTileType DestinationType
	{
		get { return destinationType; }
	}

	public override void LoadInfo(JSONObject infoObj)
	{
        base.LoadInfo(infoObj);

		// Without a TileTypes key, the power uses "DW".
		if (infoObj["TileTypes"] == null)
		{
			tileTypes = "DW";
		}
		else
		{
			tileTypes = infoObj["TileTypes"];
		}

		// hasDestinationType records whether the key was present, so None here means there is no
		// destination rather than a chosen one.
		if (infoObj["DestinationTileType"] == null)
		{
			this.destinationType = SpecialBoardTileType.None;
			this.hasDestinationType = false;
		}
		else
		{
			this.destinationType = DesignInformation.TileTypeForString(infoObj["DestinationTileType"]);
			this.hasDestinationType = true;
		}

		this.selectTileText = infoObj["SelectTileText"];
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
