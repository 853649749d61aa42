/*
 * Forwards every frame's Update to the assigned power's UpdateStep, and does nothing until
 * InitOverlay supplies a power.
 */
using UnityEngine;

public class BestPlayOverlay : MonoBehaviour {

    ChampPower champPower;

    public void InitOverlay(ChampPower _champPower) {
        this.champPower = _champPower;
    }

    void Update() {
        if (this.champPower != null) {
            this.champPower.UpdateStep();
        }
    }
}
