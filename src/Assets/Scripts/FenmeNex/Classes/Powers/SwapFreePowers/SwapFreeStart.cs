/*
 * First free-swap step. Entering shows the swap popup and hands it this power. Backing out closes
 * that popup, while moving forward leaves it open for the following step.
 */
using UnityEngine;

public class SwapFreeStart : PowerStepBase
{
    // Inspector variables

    // Public variables
    public static string TypeCode { get { return "SFS"; } }

    // Getters

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();

        SwapFreePowerPopup popup = UIManager.Instance.ShowPopup(MenuPopups.SwapFreePowerPopup).GetComponent<SwapFreePowerPopup>();
        popup.OpenPopup(champPower);
    }

    public override void ExitToNextStep()
    {
        base.ExitToNextStep();
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
        UIManager.Instance.ClosePopup(MenuPopups.SwapFreePowerPopup);
    }
}
