/*
 * Drives a champ power while it is held: Update calls its UpdateStep each frame once OpenPopup has
 * set it, and the use and cancel buttons step it forward or back. ClosePopup clears it, which
 * stops the updates.
 */
using UnityEngine;

public class MeteorPowerPopup : MonoBehaviour
{
    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;
    }

    public void ClosePopup()
    {
        champPower = null;
        UIManager.Instance.Close(this);
    }

    public void Update()
    {
        if (champPower != null)
        {
            champPower.UpdateStep();
        }
    }

    public void UseIt()
    {
        champPower.NextStep();
    }

    public void Cancel()
    {
        champPower.PreviousStep();
    }
}
