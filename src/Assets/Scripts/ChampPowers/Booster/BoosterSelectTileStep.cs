/*
 * Runs the rack-tile choice for the booster power. On entry it raises the undo-turn event and
 * opens the booster popup; on each update it reads the tapped rack tile, toggles its highlight and
 * moves the popup between tile selection and confirmation. Moving forward turns the chosen tile
 * into a BoosterMove that is applied and saved, and a successful save refreshes the in-game page
 * if it is active.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class BoosterSelectTileStep : PowerStepBase 
{	
	private UIRackTile selectedTile;
	private BoosterPopup popup;

    public BoosterSelectTileStep()
    {
	}

	public static string TypeCode
	{ 
		get { return "BSTS"; }
	}
	
	public override string GetTypeCode() 
	{
		return TypeCode;
	}
	
	public override void EnterStep() 
	{
		base.EnterStep();
		
        selectedTile = null;
        startSelection();
	}

    public void startSelection()
    {
        GameManager.Instance.eventManager.OnUndoTurn();

        popup = UIManager.Instance.ShowPopup(MenuPopups.BoosterPopup).GetComponent<BoosterPopup>();
        popup.OpenPopup(champPower);
    }

	public override void ExitToNextStep() 
	{
		base.ExitToNextStep();

		// Expects a selected tile, because its rack index is needed for the move built below.
		selectedTile.Highlight = 0;
		popup.ClosePopup();
		popup = null;
		
		(champPower as BoosterPower).selectedRackTile = selectedTile;
		
		Game game = GameManager.Instance.userData.currentPlayingGame;
		int turns = (champPower as BoosterPower).Turns;
		int value = (champPower as BoosterPower).Value;
		BoosterMove move = new BoosterMove(powerNumber, game.CurrentPlayer, value, selectedTile.rackIndex, turns);
		GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, OnSaveSuccess);
		
		selectedTile = null;
	}

	public override void ExitToPreviousStep() 
	{
        if (selectedTile)
        {
            selectedTile.Highlight = 0;
        }

        base.ExitToPreviousStep();
		
		selectedTile = null;
		popup = null;
	}

	public override void UpdateStep()
    {
        UIRackTile rackTile = PowerUtils.GetCurrentRackTileTapped();
        if (rackTile == null) {
            return;
        }

        // Tapping the selected tile again clears the selection and sends the popup back to tile
        // selection; tapping a different tile moves the highlight to that tile and asks for
        // confirmation.
        if (selectedTile != null)
        {
            selectedTile.Highlight = 0;

            if (rackTile == selectedTile)
            {
                selectedTile = null;
                popup.GoToSelectRackTile();
                return;
            }
        }
        
        selectedTile = rackTile;
        selectedTile.Highlight = 1;
        
		popup.GoToConfirmation();
    }

    private void OnSaveSuccess()
    {
		UIManager.Instance.DoIfActive<InGamePage>(page =>
		{
			page.RefreshUI();
		});
    }
}
