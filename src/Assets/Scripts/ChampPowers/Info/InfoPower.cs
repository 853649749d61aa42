/*
 * A power with no settings beyond the shared ones. Activation binds every step to this power so
 * the info step can read its description.
 */
using UnityEngine;
using SimpleJSON;

public class InfoPower : ChampPower 
{
    public InfoPower()
    {
    }

    public override void LoadInfo(JSONObject infoObj)
	{
        base.LoadInfo(infoObj);
	}
	
	public override void ActivatePower(int powerNumber) 
	{
        for (int i = 0; i < this.powerSteps.Count; i++) 
		{
			this.powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
		}
		
		base.ActivatePower(powerNumber);
	}
}
