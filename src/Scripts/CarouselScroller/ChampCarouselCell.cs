/*
 * Carousel cell showing a champion skin. When toggleDimentions is on, the sprite is forced to 2D
 * at Init and on deselection, and released on selection. CleanUp clears the skin.
 */
using UnityEngine;

public class ChampCarouselCell : CarouselCell {

	// Allows 2d -> 3d transition
	public bool toggleDimentions;

	// Assigned in inspector
	[SerializeField] private ChampSprite champSprite;

	private Skin skinRef;

	public void Init(Skin skin) {
		skinRef = skin;
		if(toggleDimentions) {
			champSprite.SetForce2D(true);
		}
		champSprite.SetSkin(skinRef);
	}

	public override void OnCellSelected() {
		if(toggleDimentions) {
			champSprite.SetForce2D(false);
		}
	}

	public override void OnCellDeselected() {
		if(toggleDimentions) {
			champSprite.SetForce2D(true);
		}
	}

	public override void CleanUp() {
		champSprite.SetSkin(null);
	}
}
