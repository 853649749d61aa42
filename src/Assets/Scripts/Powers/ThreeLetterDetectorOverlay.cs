/*
 * Forwards Unity's per-frame Update to the power's UpdateStep, doing nothing until InitOverlay has
 * supplied a power.
 */
using UnityEngine;

public class ThreeLetterDetectorOverlay : MonoBehaviour {
	private ChampPower champPower;

	public void InitOverlay (ChampPower _champPower) {
		this.champPower = _champPower;
	}

	void Update () {
		if (champPower != null)
			champPower.UpdateStep ();
	}
}
