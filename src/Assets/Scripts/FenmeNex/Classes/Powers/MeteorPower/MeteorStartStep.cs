/*
 * Confirmation step for the meteor power: on entry it opens a popup titled "Meteor" that shows the
 * power's description. Confirming moves the power on to its next step, and cancelling sends it
 * back to the previous one.
 */
using UnityEngine;

public class MeteorStartStep : PowerStepBase
{
    // Public variables
    public static string TypeCode { get { return "MSS"; } }

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();
        UIManager.Instance.OpenConfirmationPopup("Meteor",
            champPower.Description,
            () =>
            {
                champPower.NextStep();
            }, () =>
            {
                champPower.PreviousStep();
            });
    }
}
