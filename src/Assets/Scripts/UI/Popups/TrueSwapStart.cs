using UnityEngine;

// True Swap's first step: opens its popup on the power's description
public class TrueSwapStart : PowerStepBase
{
    // Public variables
    public static string TypeCode { get { return "TSStart"; } }

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();

        UIManager.Instance.ShowPopup(MenuPopups.TrueSwapPowerPopup).GetComponent<TrueSwapPowerPopup>().OpenPopup(champPower);
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
        UIManager.Instance.ClosePopup(MenuPopups.TrueSwapPowerPopup);
    }
}
