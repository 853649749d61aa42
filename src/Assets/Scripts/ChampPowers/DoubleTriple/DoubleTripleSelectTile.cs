/*
 * Lets the player tap one board tile of a special type allowed by the DoubleTriple power, then
 * builds a DoubleTripleMove for that tile and applies and saves it. Entering the step calls the
 * in-game page's undo handler and opens the power popup in its swap-tile view. UpdateStep polls
 * touches only while isStateActive is set. The save callback refreshes the in-game page and
 * advances the power to its next step, so the step moves on only after a successful save.
 */
using UnityEngine;
using System;

using System.Collections.Generic;
using SimpleJSON;

public class DoubleTripleSelectTile : PowerStepBase 
{
	public DoubleTripleSelectTile()
    {
	}

	public static string TypeCode
	{ 
		get { return "DTST"; }
	}

	public override string GetTypeCode()
    {
		return TypeCode;
	}

	private bool isStateActive;
	/// <summary>
	/// Stays null until a valid tile is tapped, and then blocks further selections until EnterStep
	/// resets it.
	/// </summary>
	private BoardTile selectedTile;

	public override void EnterStep()
    {
		base.EnterStep();

		UIManager.Instance.DoIfActive<InGamePage>(page =>
		{
			page.OnUndoButton();
		});

		isStateActive = true;
		UIManager.Instance.GetActivePopup(MenuPopups.DoubleTriplePowerPopup).GetComponent<DoubleTriplePowerPopup>().OpenPopup(champPower);
		UIManager.Instance.GetActivePopup(MenuPopups.DoubleTriplePowerPopup).GetComponent<DoubleTriplePowerPopup>().GoToSwapTile();
		
		// Reset on every entry so that a step entered again accepts a new tap.
		selectedTile = null;
	}

	public override void ExitToNextStep()
    {
		// Do NOT call GameManager.Instance.eventManager.OnMoveMade(move) here
		
		isStateActive = false;
		UIManager.Instance.ClosePopup(MenuPopups.DoubleTriplePowerPopup);
		base.ExitToNextStep();
	}

	public override void ExitToPreviousStep()
    {
		isStateActive = false;
		base.ExitToPreviousStep();
	}
	
	public override void UpdateStep()
    {
		if (isStateActive)
        {
			// Only the Began phase of the first touch counts, so holding or dragging a finger does
			// not raise repeated selections.
			if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
            {
				// Check for any tap even which the spot has been prescribed
				CheckForBoardTile(Input.touches[0].position);
			}
		}
	}
    
	private void CheckForBoardTile(Vector3 pos)
    {
		List<SpecialBoardTileType> tileTypes = new List<SpecialBoardTileType>();
		// The power stores its allowed types as one comma-separated string, and each piece is
		// converted separately.
		foreach (string typeChar in (champPower as DoubleTriple).tileTypes.Split(','))
		{
			tileTypes.Add(Game.StringToSpecialBoardTileType(typeChar));
		}

		Ray ray = BoardMechanic.Instance.boardVisualCreation.BoardCamera.boardCam.ScreenPointToRay(pos);
		// RaycastAll returns every collider along the ray, so several hits may carry a BoardTile.
		RaycastHit[] hits = Physics.RaycastAll(ray);
		
		foreach (RaycastHit hit in hits)
		{
			BoardTile tile = hit.collider.gameObject.GetComponent<BoardTile>();
			if (tile != null)
			{
				// The null check makes sure only the first qualifying hit becomes a move.
				if (selectedTile == null && tileTypes.Contains(tile.boardType))
				{
					selectedTile = tile;

					Game game = GameManager.Instance.userData.currentPlayingGame;
					DoubleTripleMove move = new DoubleTripleMove(powerNumber, tile.row, tile.column, game.CurrentPlayer, 
						(champPower as DoubleTriple).HasDestinationType, (champPower as DoubleTriple).DestinationType);							
					GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, OnSaveSuccess);

					break;
				}
			}
		}
	}

	private void OnSaveSuccess()
    {
		UIManager.Instance.DoIfActive<InGamePage>(page =>
		{
			page.RefreshUI();
		});
		
		// Advancing here instead of at the tap means a failed save leaves the power on this step.
		champPower.NextStep();
	}
}
