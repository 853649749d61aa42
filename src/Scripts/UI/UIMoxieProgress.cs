/*
 * Shows a moxie amount by turning on a leading run of fill segments and turning the rest off.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIMoxieProgress : MonoBehaviour {
	[SerializeField]
	List<GameObject> moxieFill;

	public void SetMoxieFill(int _wholeMoxie, int _moxieParts){
		int _segmentCount = 0;
		// Zero parts means all or nothing: every segment if _wholeMoxie is nonzero, none
		// otherwise.
		if (_moxieParts == 0) {
			_segmentCount = _wholeMoxie == 0 ? 0 : moxieFill.Count;
		} else {
			_segmentCount = _moxieParts;
		}

		for (int i = 0; i < moxieFill.Count; i++) {
			if (i < _segmentCount) {
				moxieFill [i].SetActive (true);
			} else {
				moxieFill [i].SetActive (false);
			}
		}
	}
}
