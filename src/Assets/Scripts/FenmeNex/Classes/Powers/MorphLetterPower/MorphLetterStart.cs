/*
 * First morph-letter step. Entering shows the morph popup and hands it this power. Backing out
 * closes the popup, while moving forward leaves it open so the later steps can reuse it.
 */
using UnityEngine;

public class MorphLetterStart : PowerStepBase
{
    // Inspector variables

    // Public variables
    public static string TypeCode { get { return "MLStart"; } }

    // Private variables

    // Getters

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();

        UIManager.Instance.ShowPopup(MenuPopups.MorphLetterPopup).GetComponent<MorphLetterPopup>().OpenPopup(champPower);
    }

    public override void ExitToNextStep()
    {
        base.ExitToNextStep();
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
        UIManager.Instance.ClosePopup(MenuPopups.MorphLetterPopup);
    }
}
