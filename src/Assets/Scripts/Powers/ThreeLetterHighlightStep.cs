/*
 * Power step that, on the local player's turn, applies and saves a ThreeLetterHighlightMove for
 * this power, then refreshes the active UI page once the save succeeds. EnterStep subscribes to
 * game-exit and turn-end events. Both exit paths unsubscribe those handlers before clearing the
 * board's hint tiles, so a later turn end or exit does not call ExitToNextStep again.
 */
using static BoardVisualCreation;
using System;
using UnityEngine;

public class ThreeLetterHighlightStep : PowerStepBase {

    [SerializeField]
    private LetterTile tilePref;
    private bool isStateActive;

	public ThreeLetterHighlightStep() {

	}

	public static string TypeCode {
		get {
			return "TLHS";
		}
	}

	public override string GetTypeCode () {
		return TypeCode;
	}

	public override void EnterStep () {
		GameManager.Instance.eventManager.OnExitGame += OnExitGame;
		// ExitToNextStep is itself the turn-end handler, so the step closes when the turn ends.
		GameManager.Instance.eventManager.OnTurnEnded += ExitToNextStep;
		base.EnterStep ();

		bool isPlayerTurn = GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.IsLocalPlayer;
		if (isPlayerTurn) {
			OpenBestWord ();
		}
	}

	private void OpenBestWord () {
		isStateActive = true;
		Game game = GameManager.Instance.userData.currentPlayingGame;
		ThreeLetterHighlightMove move = new ThreeLetterHighlightMove (powerNumber, true, game.CurrentPlayer);
		// ShowOnBoard runs only from the save callback, so the UI refresh happens after the move
		// has been stored.
		GameManager.Instance.saveStateManager.ApplyMoveAndSave (move, game, OnSaveSuccess);
	}

	private void OnSaveSuccess () {
		ShowOnBoard ();
	}

	private void OnExitGame (string game) {
		ExitToNextStep ();
	}

	public override void ExitToNextStep () {
		GameManager.Instance.eventManager.OnExitGame -= OnExitGame;
		GameManager.Instance.eventManager.OnTurnEnded -= ExitToNextStep;
		base.ExitToNextStep ();
		Clear ();
		isStateActive = false;
	}

	public override void ExitToPreviousStep () {
		GameManager.Instance.eventManager.OnExitGame -= OnExitGame;
		GameManager.Instance.eventManager.OnTurnEnded -= ExitToNextStep;
		base.ExitToPreviousStep ();
		Clear ();
		isStateActive = false;
	}

    private void Clear () {
        BoardMechanic.Instance.boardVisualCreation.ClearHintTiles();
    }

    private void ShowOnBoard () {
        UIManager.Instance.DoIfActive ((page) => {
			page.RefreshUI ();
		});
    }
}
