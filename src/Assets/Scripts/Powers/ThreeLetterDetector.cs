/*
 * Activation first binds every power step to this power and the given power number, then runs the
 * base activation.
 */
using UnityEngine;

public class ThreeLetterDetector : ChampPower {

	public ThreeLetterDetector() {

	}

	public override void ActivatePower (int powerNumber) {
		for (int i = 0; i < powerSteps.Count; i++) {
			powerSteps [i].InitStepWithPowerNumber (this, powerNumber);
		}
		base.ActivatePower (powerNumber);
	}
}
