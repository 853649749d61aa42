/*
 * When entered, applies a HighlightPlayableTilesMove built from the power's tile types for the
 * current player, with no player input. After a successful save it undoes any proposed rack tiles,
 * refreshes the in-game page if it is active, and moves to the next step.
 */
using UnityEngine;
using System;

using SimpleJSON;

public class HighlightPlayableTilesStep : PowerStepBase 
{
    public HighlightPlayableTilesStep()
    {
    }

    public static string TypeCode
	{ 
		get { return "HPTS"; }
	}

	public override string GetTypeCode() 
	{
		return TypeCode;
	}
	
	public override void EnterStep() 
	{
		base.EnterStep();
		Game game = GameManager.Instance.userData.currentPlayingGame;

		HighlightPlayableTilesMove move = new HighlightPlayableTilesMove(powerNumber, 
			(champPower as HighlightPlayableTilesPower).TileTypes, game.CurrentPlayer);

		GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, OnSaveSuccess);
	}

	private void OnSaveSuccess()
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		// The undo runs before the refresh, so the refresh sees the rack after the undo.
		if (game.CurrentPlayer.Rack.HasProposedAnything())
		{
			UIManager.Instance.DoIfActive<InGamePage>(page =>
			{
				page.OnUndoButton();
			});
		}

		UIManager.Instance.DoIfActive<InGamePage>(page =>
		{
			page.RefreshUI();
		});

		ExitToNextStep();
	}

	public override void ExitToNextStep()
    {
		// Do NOT call GameManager.Instance.eventManager.OnMoveMade(move) here
		base.ExitToNextStep();
	}
    
	public override void ExitToPreviousStep()
    {
		base.ExitToPreviousStep();
	}
}
