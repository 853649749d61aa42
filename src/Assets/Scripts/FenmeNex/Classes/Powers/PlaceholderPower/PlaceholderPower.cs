/*
 * Power with no settings of its own. Activation binds each step to it and the power number, then
 * runs the base activation.
 */
using UnityEngine;
using SimpleJSON;

public class PlaceholderPower : ChampPower
{
    public override void ActivatePower(int powerNumber)
    {
        for (int i = 0; i < powerSteps.Count; i++)
        {
            powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }
}
