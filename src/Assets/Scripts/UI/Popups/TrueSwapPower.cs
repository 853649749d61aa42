/*
 * Holds the True Swap picks that the steps fill in: rack index, rack letter and the letter to swap
 * with. On activation it clears the two letters and hands every step this power and its number.
 */
using UnityEngine;

public class TrueSwapPower : ChampPower
{
    // Inspector variables

    // Public variables
    [HideInInspector]
    public string letterToSwap = null;

    [HideInInspector]
    public string letterToSwapWith = null;

    [HideInInspector]
    public int letterIndex = -1;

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
