/*
 * Configures the double-next-word power. The multiplier is read from the Multiplier key as an
 * integer and defaults to 2. Activation clears the chosen rack tile and binds every step to this
 * power before the base class starts the steps.
 */
using UnityEngine;
using SimpleJSON;

public class DoubleNextWordPower : ChampPower 
{
	[HideInInspector]
	public UIRackTile selectedRackTile;

	private float multiplier;

    public DoubleNextWordPower()
    {
    }

    public float Multiplier
	{
		get { return multiplier; }
	}

	public override void LoadInfo(JSONObject infoObj)
	{
        base.LoadInfo(infoObj);

		if (infoObj["Multiplier"] != null)
		{
			this.multiplier = (int)(infoObj["Multiplier"].AsInt);
		}
		else
		{
			this.multiplier = 2;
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
