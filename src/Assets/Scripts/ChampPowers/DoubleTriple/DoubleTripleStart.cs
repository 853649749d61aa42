/*
 * First step of the double/triple power. Entering it opens the power popup for the owning power,
 * and going back to the previous step closes that popup again, while moving forward leaves the
 * popup as it is.
 */
using UnityEngine;
using System;

using SimpleJSON;

public class DoubleTripleStart : PowerStepBase 
{
    public DoubleTripleStart()
    {
    }

    public static string TypeCode
	{ 
		get { return "DTS"; }
	}

	public override string GetTypeCode() 
	{
		return TypeCode;
	}
	
	public override void EnterStep() 
	{
		base.EnterStep();
		UIManager.Instance.ShowPopup(MenuPopups.DoubleTriplePowerPopup).GetComponent<DoubleTriplePowerPopup>().OpenPopup(champPower);
	}

	public override void ExitToNextStep() 
	{
		// Do NOT call GameManager.Instance.eventManager.OnMoveMade(move) here
		
		base.ExitToNextStep();
	}

	public override void ExitToPreviousStep() 
	{
		base.ExitToPreviousStep();
		UIManager.Instance.ClosePopup(MenuPopups.DoubleTriplePowerPopup);
	}
}
