/*
 * Passive power that only reports itself as a swap expert.
 */
using UnityEngine;

public class PassiveSwapExpert : PassivePower
{
    public override bool IsSwapExpert()
    {
        return true;
    }
}
