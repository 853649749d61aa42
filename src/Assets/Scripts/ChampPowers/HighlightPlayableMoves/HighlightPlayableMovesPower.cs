/*
 * Configures the highlight-playable-moves power. MaxWordsShown is read from JSON and later passed
 * into the move by its step. Activation binds every step to this power before the base class
 * starts them.
 */
using UnityEngine;
using SimpleJSON;

public class HighlightPlayableMovesPower : ChampPower 
{
    public int maxWordsShown;

    public HighlightPlayableMovesPower()
    {
	}

	public int MaxWordsShown
	{
		get { return maxWordsShown; }
	}
	
	public override void LoadInfo(JSONObject infoObj)
	{
        base.LoadInfo(infoObj);

		this.maxWordsShown = (int)(infoObj["MaxWordsShown"]);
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
