/*
 * Forwards the use and cancel buttons to the power set by Open, stepping it forward or back; Open
 * must be called first.
 */
using UnityEngine;
public class MeteorStartContainer : MonoBehaviour
{
    private ChampPower powerRef;

    public void Open(ChampPower _powerRef)
    {
        powerRef = _powerRef;
    }

    public void OnCancel()
    {
        powerRef.PreviousStep();
    }

    public void OnUseIt()
    {
        powerRef.NextStep();
    }
}
