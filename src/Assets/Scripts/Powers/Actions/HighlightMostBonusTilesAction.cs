/*
 * Passive champ action that finds which of the current player's possible moves covers the most
 * empty bonus squares, and highlights those squares. PerformAction runs the word finder's full
 * move search as a coroutine using the available rack letters. It scores each option by counting
 * its empty squares whose bonus type passes IsApplicableBonus. It then applies a
 * HighlightABonusMove for the winning option's squares without saving. The champ message is
 * returned whether or not anything gets highlighted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BoardVisualCreation;
using SimpleJSON;

public class HighlightMostBonusTilesAction : PassiveAction {
	public HighlightMostBonusTilesAction(JSONObject obj) : base (obj) {}

	new public static string TypeCode => "HighlightMostBonusTilesAction";
	public override string GetTypeCode()
	{
		return TypeCode;
	}

	public static PassiveAction Make(JSONObject obj) {
		return new HighlightMostBonusTilesAction(obj);
	}

	public override IEnumerator DoesApply (Game game, Action<bool> callback) {
		callback.Invoke (true);
		yield break;
	}

	public override IEnumerator PerformAction (Champ champ, Game game, Action<List<ActionTaken>> callback) {
		List<ActionTaken> retval = new List<ActionTaken>();
		retval.Add (new ActionTaken (powerNumber, champ, champ.champName + " says \"I highlighted some reachable bonus squares for you!\""));

		string[,] grid = game.GetCurrentGrid ();
		int[,] scoreGrid = game.GetScoreGrid (champ);
		SpecialBoardTileType[,] bonusTiles = game.GetBonusTiles ();
		List<string> rack = game.CurrentPlayer.Rack.Letters;
		int boardSize = grid.GetLength (0);
		bool[,] highlight = new bool[boardSize, boardSize];
		for (int i = 0; i < boardSize; i++) {
			for (int j = 0; j < boardSize; j++) {
				highlight [i, j] = false;
			}
		}

		List<MoveOption> theOptions = null;
		yield return BoardMechanic.Instance.StartCoroutine (WordFinder.FindAllMoveOptions (champ, grid, bonusTiles, scoreGrid, game.CurrentPlayer.Rack.AvailableLetters, (ret) => { theOptions = ret; }));
		// With no move options, the message is still returned but no highlight move is applied.
		if (theOptions.Count == 0) {
			callback.Invoke (retval);
			yield break;
		}
		MoveOption bestOption = theOptions [0];
		// Starting at -1 lets an option with zero bonus squares still win when no option has any.
		int bestSoFar = -1;
		foreach (var opt in theOptions) {
			//count the bonus squares
			int bonusCount = 0;
			foreach (Tuple<int, int> coord in opt.range.Coordinates) {
				if (grid [coord.Item1, coord.Item2] == string.Empty && IsApplicableBonus (bonusTiles [coord.Item1, coord.Item2]))
					bonusCount++;
			}
			// The strict > keeps the earliest option on ties. If options A and B each cover two
			// bonus squares, A's squares are highlighted.
			if (bonusCount > bestSoFar) {
				bestSoFar = bonusCount;
				bestOption = opt;
			}
		}
		List<Tuple<int, int>> coords = new List<Tuple<int, int>>();
		foreach (Tuple<int, int> coord in bestOption.range.Coordinates) {
			if (IsApplicableBonus (bonusTiles [coord.Item1, coord.Item2]) && grid [coord.Item1, coord.Item2] == string.Empty) {
				coords.Add (coord);
			}
		}

		HighlightABonusMove m = new HighlightABonusMove (-1, coords, game.CurrentPlayer);
		yield return BoardMechanic.Instance.StartCoroutine (GameManager.Instance.saveStateManager.ApplyMoveNoSave (m, game));
        callback.Invoke (retval);
	}

	/// <summary>
	/// None, MR and CN squares do not count as bonuses here; every other tile type does.
	/// </summary>
	private bool IsApplicableBonus (SpecialBoardTileType tile) {
		if (tile == SpecialBoardTileType.None || tile == SpecialBoardTileType.MR || tile == SpecialBoardTileType.CN)
			return false;
		return true;
	}
}
