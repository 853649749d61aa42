/*
 * Passes itself and the activation number to each step before the base activation, and has no
 * configuration of its own.
 */
using UnityEngine;

public class BestWordSlowRevealPower : ChampPower {

    public override void ActivatePower(int powerNumber)
    {
        for (int i = 0; i < this.powerSteps.Count; ++i)
        {
            this.powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }

}
