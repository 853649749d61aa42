/*
 * Runs the tile-selection step of the swap-free power, where the player taps rack tiles to toggle
 * them in or out of the swap. EnterStep fires the undo-turn event, opens the popup in its swap
 * view and starts an empty selection. UpdateStep toggles each tapped tile in the SwapFree power's
 * indexesToSwap and lettersToSwap lists, mirrors that with a blue border and selectedTiles, and
 * enables the swap button while anything is selected. Confirming applies and saves a SwapTileMove,
 * and going back clears the borders and closes the popup.
 */
using System.Collections.Generic;
using static BoardVisualCreation;
using UnityEngine;

public class SwapFreeTileSelect : PowerStepBase {
	private List<UIRackTile> selectedTiles;

	public SwapFreeTileSelect() {

	}

	public static string TypeCode {
		get {
			return "SFTS";
		}
	}

	public override string GetTypeCode () {
		return TypeCode;
	}

	public override void EnterStep () {
		base.EnterStep ();
		GameManager.Instance.eventManager.OnUndoTurn.Invoke ();
		UIManager.Instance.GetActivePopup (MenuPopups.SwapFreePowerPopup).GetComponent<SwapFreePowerPopup> ().OpenPopup (champPower);
		UIManager.Instance.GetActivePopup (MenuPopups.SwapFreePowerPopup).GetComponent<SwapFreePowerPopup> ().GoToSwapView ();
		selectedTiles = new List<UIRackTile> ();
	}

	/// <summary>
	/// Membership is decided by index, but the letter is removed by value, so with duplicate
	/// letters List.Remove drops the first equal entry in lettersToSwap.
	/// </summary>
	void OnLetterPressed (int _index, string _letter) {
		if ((champPower as SwapFree).indexesToSwap.Contains (_index)) {
			(champPower as SwapFree).indexesToSwap.Remove (_index);
			(champPower as SwapFree).lettersToSwap.Remove (_letter);
		} else {
			(champPower as SwapFree).indexesToSwap.Add (_index);
			(champPower as SwapFree).lettersToSwap.Add (_letter);
		}
	}

	public override void ExitToNextStep () {
		base.ExitToNextStep ();

		UIManager.Instance.ClosePopup (MenuPopups.SwapFreePowerPopup);
		List<int> indexes = (champPower as SwapFree).indexesToSwap;
		List<string> letters = (champPower as SwapFree).lettersToSwap;
		bool swapEasyLetters = (champPower as SwapFree).guaranteeDifferent;
		Game game = GameManager.Instance.userData.currentPlayingGame;

		SwapTileMove move = new SwapTileMove (this.powerNumber, indexes, letters, swapEasyLetters, false, game.CurrentPlayer);
		// OnSaveSuccess is empty, so nothing further happens once the save completes.
		GameManager.Instance.saveStateManager.ApplyMoveAndSave (move, game, OnSaveSuccess);
	}

	private void OnSaveSuccess () {
	}

	public override void ExitToPreviousStep () {
		ResetTiles ();
		UIManager.Instance.ClosePopup (MenuPopups.SwapFreePowerPopup);
		base.ExitToPreviousStep ();
	}

	public override void UpdateStep() {
		UIRackTile selectedTile = PowerUtils.GetCurrentRackTileTapped ();
		if (selectedTile != null) {
			int index = selectedTile.rackIndex;
			string letter = selectedTile.Letter;
			OnLetterPressed (index, letter);
			if ((champPower as SwapFree).indexesToSwap.Contains (index)) {
				selectedTiles.Add (selectedTile);
				selectedTile.AddOverlay (TileOverlay.SelectionBorderBlue, new Vector3 (0f, 0f, 0.2f), new Vector3 (1.5f, 1.5f, 1.5f));
			} else {
				selectedTiles.Remove (selectedTile);
				selectedTile.RemoveOverlay (TileOverlay.SelectionBorderBlue);
			}

			UIManager.Instance.GetActivePopup (MenuPopups.SwapFreePowerPopup).GetComponent<SwapFreePowerPopup> ().UpdateSwapButton (selectedTiles.Count > 0);
		}
	}

	/// <summary>
	/// Only the overlays are removed, and the index and letter lists on the power are left as they
	/// are.
	/// </summary>
	private void ResetTiles () {
		foreach (UIRackTile tile in selectedTiles) {
			tile.RemoveOverlay (TileOverlay.SelectionBorderBlue);
		}
	}
}
