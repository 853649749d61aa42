/*
 * Applies a HighlightPlayableMovesMove for the current player, limited by the power's
 * MaxWordsShown, as soon as the step is entered. Its success callback runs after the save: it
 * undoes any tiles already proposed from the rack, refreshes the in-game page if it is shown, and
 * moves to the next step, so the step needs no player input.
 */
using UnityEngine;
using System;

using SimpleJSON;

public class HighlightPlayableMovesStep : PowerStepBase 
{
    public HighlightPlayableMovesStep()
    {
    }

    public static string TypeCode
	{ 
		get { return "HPMS"; }
	}

	public override string GetTypeCode() 
	{
		return TypeCode;
	}
	
	public override void EnterStep() 
	{
		base.EnterStep();
		Game game = GameManager.Instance.userData.currentPlayingGame;

		HighlightPlayableMovesMove move = new HighlightPlayableMovesMove(powerNumber, game.CurrentPlayer, 
			(champPower as HighlightPlayableMovesPower).MaxWordsShown);

		GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, OnSaveSuccess);
	}

	private void OnSaveSuccess()
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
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
