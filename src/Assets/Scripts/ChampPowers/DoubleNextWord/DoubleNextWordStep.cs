/*
 * Applies the double-next-word move for the current player as soon as the step is entered, with no
 * player input. After a successful save it undoes any tiles the player has already proposed,
 * refreshes the in-game page if it is active, and then moves to the next step.
 */
using UnityEngine;
using System;

using SimpleJSON;

public class DoubleNextWordStep : PowerStepBase 
{	
    public DoubleNextWordStep()
    {
	}

	public static string TypeCode
	{ 
		get { return "DNWS"; }
	}
	
	public override string GetTypeCode() 
	{
		return TypeCode;
	}

	public override void EnterStep() 
	{
		base.EnterStep();

		Game game = GameManager.Instance.userData.currentPlayingGame;
		DoubleNextWordMove move = new DoubleNextWordMove(powerNumber, game.CurrentPlayer);
		GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, OnSaveSuccess);
	}

	private void OnSaveSuccess()
	{
		if (GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.Rack.HasProposedAnything())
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
		base.ExitToNextStep();
	}

	public override void ExitToPreviousStep() 
	{
        base.ExitToPreviousStep();
	}
}
