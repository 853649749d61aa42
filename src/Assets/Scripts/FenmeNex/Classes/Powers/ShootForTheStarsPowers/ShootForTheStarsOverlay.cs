/*
 * Drives a power every frame: once InitOverlay sets the power, Update calls its UpdateStep, and
 * before that it does nothing.
 */
using UnityEngine;

public class ShootForTheStarsOverlay : MonoBehaviour
{
    ChampPower champPower;

    public void InitOverlay(ChampPower _champPower)
    {
        champPower = _champPower;
    }

    // Update is called once per frame
    void Update()
    {
        if (champPower != null)
        {
            champPower.UpdateStep();
        }
    }
}
