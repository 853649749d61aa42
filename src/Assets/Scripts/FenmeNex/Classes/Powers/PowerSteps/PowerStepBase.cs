/*
 * Base class for one step of a power. A power calls InitStepWithPowerNumber on its steps before
 * activating, so champPower and powerNumber are set by the time the hooks run. Each hook does
 * nothing by default.
 */
using UnityEngine;

public abstract class PowerStepBase : MonoBehaviour
{
    // Inspector variables

    // Public variables

    // Private variables
    protected ChampPower champPower;
    protected int powerNumber;

    // Getters

    // Inherited methods
    public abstract string GetTypeCode();


    public void InitStepWithPowerNumber(ChampPower _power, int _powerNumber)
    {
        powerNumber = _powerNumber;
        champPower = _power;
    }

    public virtual void EnterStep()
    {
        
    }

    public virtual void ExitToNextStep()
    {
        
    }

    public virtual void ExitToPreviousStep()
    {
        
    }

    public virtual void UpdateStep()
    {

    }
}
