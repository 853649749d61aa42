/*
 * Configures the booster power from its JSON entry. On activation it clears the previously chosen
 * rack tile and binds every configured step to this power and power number before the base class
 * starts the steps. The tile-selection step reads Value and Turns to build the booster move.
 */
using UnityEngine;
using SimpleJSON;

public class BoosterPower : ChampPower 
{
	[HideInInspector]
	public UIRackTile selectedRackTile;

	private int value;
	private int turns;

    public BoosterPower()
    {
    }

    public int Value
	{
		get { return value; }
	}

	public int Turns
	{
		get { return turns; }
	}

	public override void LoadInfo(JSONObject infoObj)
	{
        base.LoadInfo(infoObj);

		if (infoObj["Turns"] != null)
		{
			this.turns = (int)(infoObj["Turns"]);
		}
		else
		{
			this.turns = -1; // Infinity!
		}
			
		// Value defaults to 1 when the key is absent, and a Turns of -1 is passed on to the move
		// unchanged.
		if (infoObj["Value"] != null)
		{
			this.value = (int)(infoObj["Value"].AsInt);
		}
		else
		{
			this.value = 1;
		}
	}
	
	public override void ActivatePower(int powerNumber) 
	{
		this.selectedRackTile = null;
		
		for (int i = 0; i < this.powerSteps.Count; i++) 
		{
			this.powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
		}
		
		base.ActivatePower(powerNumber);
	}
}
