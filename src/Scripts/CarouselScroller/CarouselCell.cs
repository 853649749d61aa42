/*
 * Base cell for the Carousel: Init sets the shown sprite, and the selection and cleanup hooks do
 * nothing unless a subclass overrides them.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselCell : MonoBehaviour {
	public GameObject cellRoot; // Assigned in Inspector
	[SerializeField] protected Image targetImage; // Assigned in Inspector
	public CanvasGroup canvas;

	public void Init(Sprite sprite) {
		targetImage.sprite = sprite;
	}

	public virtual void OnCellSelected() {
	}

	public virtual void OnCellDeselected() {
	}

	public virtual void CleanUp() {
	}
}
