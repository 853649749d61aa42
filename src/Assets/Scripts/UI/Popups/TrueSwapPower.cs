using UnityEngine;

public class TrueSwapPower : ChampPower
{
    // Inspector variables

    // Public variables
    [HideInInspector]
    public string letterToSwap = null;

    [HideInInspector]
    public string letterToSwapWith = null;

    // Inherited methods
    public override void ActivatePower(int powerNumber)
    {
        letterToSwap = null;
        letterToSwapWith = null;

        for (int i = 0; i < powerSteps.Count; i++)
        {
            powerSteps[i].InitStepWithPowerNumber(this, powerNumber);
        }
        base.ActivatePower(powerNumber);
    }
}
