/*
 * Opening step of the three-letter detector power, where entering shows the detector popup for
 * this power. Leaving in either direction closes that popup before the base step logic runs. The
 * popup reference is kept from EnterStep so both exits close the same instance.
 */
using UnityEngine;

public class ThreeLetterDetectorStart : PowerStepBase {
	private ThreeLetterDetectorPowerPopup popup;

	public ThreeLetterDetectorStart() {

	}

	public static string TypeCode {
		get {
			return "TLDS";
		}
	}

	public override string GetTypeCode () {
		return TypeCode;
	}

	public override void EnterStep () {
		base.EnterStep ();
		popup = UIManager.Instance.ShowPopup (MenuPopups.ThreeLetterDetectorPowerPopup).GetComponent<ThreeLetterDetectorPowerPopup> ();
		popup.OpenPopup (this.champPower);
	}

	public override void ExitToNextStep () {
		UIManager.Instance.Close (popup);
		base.ExitToNextStep ();
	}

	public override void ExitToPreviousStep () {
		UIManager.Instance.Close (popup);
		base.ExitToPreviousStep ();
	}
}
