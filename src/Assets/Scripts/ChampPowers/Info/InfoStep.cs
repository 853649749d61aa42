/*
 * Shows the power's description in an information popup whose close callback moves the power
 * forward. A touch that begins while the step is active also moves it forward.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class InfoStep : PowerStepBase
{
	private List<GameObject> tileObjs;
	private BestPlayOverlay overlay;
    private bool isStateActive;

	public InfoStep()
    {
	}

	public static string TypeCode
	{ 
		get { return "IS"; }
	}
	
	public override string GetTypeCode() 
	{
		return TypeCode;
	}
	
	public override void EnterStep() 
	{
		base.EnterStep();
        isStateActive = true;

        UIManager.Instance.OpenInformationPopup("Information", (champPower as InfoPower).Description, ExitToNextStep, false);
    }
	
	public override void ExitToNextStep() 
	{
		base.ExitToNextStep();
        isStateActive = false;
    }
	
	public override void ExitToPreviousStep() 
	{
		base.ExitToPreviousStep();
        isStateActive = false;
    }

    public override void UpdateStep()
    {
        // isStateActive is cleared on either exit, so touches after leaving the step no longer
        // move the power forward.
        if (isStateActive)
        {
            if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
            {
                ExitToNextStep();
            }
        }
    }
}
