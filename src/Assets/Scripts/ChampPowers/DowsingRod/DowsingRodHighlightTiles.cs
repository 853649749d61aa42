/*
 * Shows the Dowsing Rod popup and waits for the player to tap a lowercase rack tile, then applies
 * and saves a DowsingRodMove. After the save, it searches every move option for the local player's
 * rack and hints each newly placed board cell whose letter matches the chosen tile. If nothing
 * matches, an information popup leads to RefreshAndExit. EnterStep subscribes to the exit-game and
 * turn-ended events and both exit paths unsubscribe them, so each entry must end in one of the
 * exits. isStateActive and selectedTile together gate touch polling.
 */
using UnityEngine;
using System;

using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.EventSystems;

public class DowsingRodHighlightTiles : PowerStepBase 
{
	[SerializeField] private LetterTile tilePref;
	/// <summary>
	/// Kept so that either exit closes the same popup instance that EnterStep showed.
	/// </summary>
	private DowsingRodPopup popup;
	private bool isStateActive;
	private UIRackTile selectedTile;

    public DowsingRodHighlightTiles()
    {
    }

    public static string TypeCode
	{ 
		get { return "DRHT"; }
	}

	public override string GetTypeCode() 
	{
		return TypeCode;
	}
	
	public override void EnterStep() 
	{
        GameManager.Instance.eventManager.OnExitGame += OnExitGame;
        // The turn-ended handler is ExitToNextStep itself, so the end of a turn closes this step
        // directly.
        GameManager.Instance.eventManager.OnTurnEnded += ExitToNextStep;

        base.EnterStep();

        popup = UIManager.Instance.ShowPopup(MenuPopups.DowsingRodPopup).GetComponent<DowsingRodPopup>();
        popup.OpenPopup(champPower);
		isStateActive = true;
	}

	private void OpenDowsingRod()
	{
		UIManager.Instance.ClosePopup(MenuPopups.DowsingRodPopup);
		Clear();

		Game game = GameManager.Instance.userData.currentPlayingGame;
		DowsingRodMove move = new DowsingRodMove(powerNumber, game.CurrentPlayer);

		GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, OnSaveSuccess);
	}
	
    private void OnSaveSuccess()
    {
		// isStateActive is cleared right after the search starts, so taps are ignored while it
		// runs and after it.
		BoardMechanic.Instance.boardVisualCreation.StartCoroutine(ShowOnBoard());

		isStateActive = false;
    }

    private void OnExitGame(string game)
    {
        ExitToNextStep();
    }

    public override void ExitToNextStep() 
	{
        // These remove the handlers added in EnterStep; without this, a later turn end or game
        // exit would call this step again.
        GameManager.Instance.eventManager.OnExitGame -= OnExitGame;
        GameManager.Instance.eventManager.OnTurnEnded -= ExitToNextStep;

        UIManager.Instance.Close(popup);

		base.ExitToNextStep();

		Clear();

		isStateActive = false;
	}

	public override void ExitToPreviousStep() 
	{
        GameManager.Instance.eventManager.OnExitGame -= OnExitGame;
        GameManager.Instance.eventManager.OnTurnEnded -= ExitToNextStep;

		UIManager.Instance.Close(popup);

		base.ExitToPreviousStep();

		Clear();

		isStateActive = false;
	}
	
	public override void UpdateStep() 
	{
		if (isStateActive && selectedTile == null)
		{
			if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began) 
			{
				// Check for any tap even which the spot has been prescribed
				CheckForRackTile(Input.touches[0].position);
			}
		}
	}

	private void CheckForRackTile(Vector3 position)
	{
		// GetTileUnderPointer yields null for blank or uppercase tiles, so such taps leave the
		// step waiting.
		selectedTile = GetTileUnderPointer(position);
		if (selectedTile != null)
		{
			OpenDowsingRod();
		}
		else
		{
			selectedTile = null;
		}
	}

	private void Clear()
	{
		BoardMechanic.Instance.boardVisualCreation.ClearHintTiles();
	}

    private IEnumerator ShowOnBoard()
    {
        UIManager.Instance.DoIfActive<InGamePage>(page =>
        {
            page.SetRackHighlightActive(false);
        });

		Game game = GameManager.Instance.userData.currentPlayingGame;

		string[,] grid = game.GetCurrentGrid();
		List<string> rack = game.LocalPlayer.Rack.AvailableLetters;

		int boardSize = grid.GetLength(0);
		// Square, sized from the grid's first dimension and indexed [column,row] like the
		// coordinates below.
		string[,] highlight = new string[boardSize, boardSize];
		
		Champ champ = game.LocalPlayer.Champ;
		bool found = false;

        List<MoveOption> allOptions = null;
		// Waits for the search to finish; the callback fills allOptions before the loop reads it.
		yield return BoardMechanic.Instance.boardVisualCreation.StartCoroutine(WordFinder.FindAllMoveOptions(champ, grid, game.GetBonusTiles(),
                game.GetScoreGrid(champ), rack, ret => { allOptions = ret; }));

		foreach (MoveOption option in allOptions)
		{
			foreach (int i in option.placedIndexes)
			{
				// Only placed indexes are checked: for the word "cat" with placedIndexes {0,2} and
				// the selected letter "t", index 0 gives "c" and fails, while index 2 matches and
				// marks Coordinates[2].
				int column = option.range.Coordinates[i].Item1;
				int row = option.range.Coordinates[i].Item2;

				// When the selected letter is a space or already uppercase, any uppercase letter
				// in a word is also accepted as a match.
				bool canBeBlank = (selectedTile.Letter == selectedTile.Letter.ToUpper()) || (selectedTile.Letter == " ");
				string letter = option.word.Substring(i, 1);
				if (letter == selectedTile.Letter || (canBeBlank && letter == letter.ToUpper()))
				{
					// Several options may mark the same cell, and the last one written wins.
					highlight[column,row] = letter;
					found = true;
				}
			}
		}
		
		if (found)
		{
			for (int column = 0; column < game.BoardHeight; column++)
			{
				for (int row = 0; row < game.BoardWidth; row++)
				{
					if (string.IsNullOrEmpty(highlight[column,row]))
					{
						continue;
					}
					
					BoardMechanic.Instance.boardVisualCreation.HintTile(column, row, highlight[column,row]);
				}
			}
		}
		else
		{
			// RefreshAndExit runs as the popup's callback, so the step stays open until the player
			// dismisses it.
			UIManager.Instance.OpenInformationPopup("Dowsing Rod", "No locations found :-(", RefreshAndExit, true);
		}

		selectedTile = null;
	}

	private void RefreshAndExit()
	{
		Player localPlayer = GameManager.Instance.userData.currentPlayingGame.LocalPlayer;

		// Undo is sent only when the rack has proposed letters.
		if (localPlayer.Rack.HasProposedAnything())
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

	private UIRackTile GetTileUnderPointer(Vector3 position)
	{
		PointerEventData p = new PointerEventData(EventSystem.current);
		p.pointerId = -1;
		p.position = position;
		List<RaycastResult> raycastResults = new List<RaycastResult>();
		EventSystem.current.RaycastAll(p, raycastResults);
		
		foreach (RaycastResult result in raycastResults)
		{
			UIRackTile tile = result.gameObject.GetComponent<UIRackTile>();
			if (tile != null)
			{
				// The first rack tile hit decides the result, and later raycast results are not
				// checked.
				if ((tile.Letter == " ") || (tile.Letter == tile.Letter.ToUpper()))
				{
					return null;
				}

				return tile;
			}
		}
		return null;
	}
}
