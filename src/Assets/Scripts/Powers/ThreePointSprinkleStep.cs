/*
 * Power step that, on the local player's turn, scatters point boosts over empty board squares and
 * applies and saves them as one ThreePointSprinkleMove. The selection coroutine runs on the
 * board's visual-creation object. It gathers every empty square, plus every square some available
 * move would place a tile on, then fills the boosts from four candidate pools in priority order.
 * Event subscription, exit handling, hint clearing and the post-save UI refresh follow the same
 * pattern as ThreeLetterHighlightStep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BoardVisualCreation;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class ThreePointSprinkleStep : PowerStepBase {
	private bool isStateActive;

	public ThreePointSprinkleStep() {

	}

	public static string TypeCode {
		get {
			return "TPSS";
		}
	}

	public override string GetTypeCode () {
		return TypeCode;
	}

	public override void EnterStep () {
		GameManager.Instance.eventManager.OnExitGame += OnExitGame;
		GameManager.Instance.eventManager.OnTurnEnded += ExitToNextStep;
		base.EnterStep ();

		bool isPlayerTurn = GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.IsLocalPlayer;
		if (isPlayerTurn) {
			// SprinkeThreePoints yields on the word finder, so it has to be started as a coroutine
			// rather than called directly.
			BoardMechanic.Instance.boardVisualCreation.StartCoroutine (SprinkeThreePoints ());
		}
	}

	private System.Collections.IEnumerator SprinkeThreePoints () {
		isStateActive = true;
		Game game = GameManager.Instance.userData.currentPlayingGame;

		List<PointBoostInfo> pointBoosts = new List<PointBoostInfo> ();
		string[,] grid = game.GetCurrentGrid ();
		Champ champ = game.LocalPlayer.Champ;
		int[,] scoreGrid = game.GetScoreGrid (champ);
		List<string> rack = game.CurrentPlayer.Rack.Letters;
		int boardSize = grid.GetLength (0);

		// Pools 1 and 3 start as the squares a legal move would fill; pools 2 and 4 start as every
		// empty square. After each pick, pools 1 and 2 also lose every square that shares its row
		// or column, which keeps their picks spread out. Pools 3 and 4 lose only the picked
		// square.
		List<Tuple<int, int>> pass1Candidates = new List<Tuple<int, int>> ();
		List<Tuple<int, int>> pass2Candidates = new List<Tuple<int, int>> ();
		List<Tuple<int, int>> pass3Candidates = new List<Tuple<int, int>> ();
		List<Tuple<int, int>> pass4Candidates = new List<Tuple<int, int>> ();

		List<Tuple<int, int>> candidates = new List<Tuple<int, int>> ();
		for (int i = 0; i < game.BoardHeight; i++) {
			for (int j = 0; j < game.BoardWidth; j++) {
				if (string.IsNullOrEmpty (grid [i, j])) {
					pass2Candidates.Add (new Tuple<int, int> (i, j));
					pass4Candidates.Add (new Tuple<int, int> (i, j));
				}
			}
		}

		List<MoveOption> allOptions = null;
		yield return BoardMechanic.Instance.boardVisualCreation.StartCoroutine (WordFinder.FindAllMoveOptions (champ, grid, game.GetBonusTiles (), scoreGrid, game.CurrentPlayer.Rack.AvailableLetters, (ret) => {
			allOptions = ret;
		}));

		List<MoveOption> theOptions = new List<MoveOption> ();
		foreach (var opt in allOptions) {
			// placedIndexes are indexes into the option's range coordinates and pick out only the
			// squares that the move would newly fill.
			foreach (int i in opt.placedIndexes) {
				Tuple<int, int> coord = opt.range.Coordinates [i];
				// Tuple<int,int> compares by value, so Contains and Remove match equal coordinates
				// that come from different options.
				if (!pass1Candidates.Contains (coord)) {
					pass1Candidates.Add (coord);
					pass3Candidates.Add (coord);
				}
			}
		}

		// The points per square and the number of squares both come from champPower, read as a
		// ThreePointSprinklePower.
		int pointsToGrant = (champPower as ThreePointSprinklePower).Points;
		int tilesToBoost = (champPower as ThreePointSprinklePower).Tiles;
		// Each loop stops once enough squares are chosen or its pool is empty, and the next loop
		// carries on filling. Example with Tiles 3: picking (2,5) from pool 1 removes row 2 and
		// column 5 from pools 1 and 2. If pool 1 is then empty, the other two picks come from pool
		// 2, still avoiding row 2 and column 5.
		while (pointBoosts.Count < tilesToBoost && pass1Candidates.Count > 0) {
			Tuple<int, int> coord = pass1Candidates [UnityEngine.Random.Range (0, pass1Candidates.Count)];
			pointBoosts.Add (new PointBoostInfo (coord.Item1, coord.Item2, pointsToGrant));
			pass1Candidates.Remove (coord);
			pass2Candidates.Remove (coord);
			pass3Candidates.Remove (coord);
			pass4Candidates.Remove (coord);

			var rowCandidateList = new List<Tuple<int, int>> ();
			foreach (var op in pass1Candidates) {
				if (op.Item1 != coord.Item1 && op.Item2 != coord.Item2) {
					rowCandidateList.Add (op);
				}
			}
			pass1Candidates = rowCandidateList;
			var rowCandidateList2 = new List<Tuple<int, int>> ();
			foreach (var op in pass2Candidates) {
				if (op.Item1 != coord.Item1 && op.Item2 != coord.Item2) {
					rowCandidateList2.Add (op);
				}
			}
			pass2Candidates = rowCandidateList2;
		}
		while (pointBoosts.Count < tilesToBoost && pass2Candidates.Count > 0) {
			Tuple<int, int> coord = pass2Candidates [UnityEngine.Random.Range (0, pass2Candidates.Count)];
			pointBoosts.Add (new PointBoostInfo (coord.Item1, coord.Item2, pointsToGrant));
			pass1Candidates.Remove (coord);
			pass2Candidates.Remove (coord);
			pass3Candidates.Remove (coord);
			pass4Candidates.Remove (coord);

			var rowCandidateList = new List<Tuple<int, int>> ();
			foreach (var op in pass1Candidates) {
				if (op.Item1 != coord.Item1 && op.Item2 != coord.Item2) {
					rowCandidateList.Add (op);
				}
			}
			pass1Candidates = rowCandidateList;
			var rowCandidateList2 = new List<Tuple<int, int>> ();
			foreach (var op in pass2Candidates) {
				if (op.Item1 != coord.Item1 && op.Item2 != coord.Item2) {
					rowCandidateList2.Add (op);
				}
			}
			pass2Candidates = rowCandidateList2;
		}
		// Pool 3 is never filtered by row or column. Once no spread-out square remains, later
		// boosts may share a row or column with earlier picks while still favouring reachable
		// squares.
		while (pointBoosts.Count < tilesToBoost && pass3Candidates.Count > 0) {
			Tuple<int, int> coord = pass3Candidates [UnityEngine.Random.Range (0, pass3Candidates.Count)];
			pointBoosts.Add (new PointBoostInfo (coord.Item1, coord.Item2, pointsToGrant));
			pass1Candidates.Remove (coord);
			pass2Candidates.Remove (coord);
			pass3Candidates.Remove (coord);
			pass4Candidates.Remove (coord);

			var rowCandidateList = new List<Tuple<int, int>> ();
			foreach (var op in pass1Candidates) {
				if (op.Item1 != coord.Item1 && op.Item2 != coord.Item2) {
					rowCandidateList.Add (op);
				}
			}
			pass1Candidates = rowCandidateList;
			var rowCandidateList2 = new List<Tuple<int, int>> ();
			foreach (var op in pass2Candidates) {
				if (op.Item1 != coord.Item1 && op.Item2 != coord.Item2) {
					rowCandidateList2.Add (op);
				}
			}
			pass2Candidates = rowCandidateList2;
		}
		// Pool 4 is the last resort and holds any remaining empty square. If the board has fewer
		// empty squares than Tiles, the move carries fewer boosts.
		while (pointBoosts.Count < tilesToBoost && pass4Candidates.Count > 0) {
			Tuple<int, int> coord = pass4Candidates [UnityEngine.Random.Range (0, pass4Candidates.Count)];
			pointBoosts.Add (new PointBoostInfo (coord.Item1, coord.Item2, pointsToGrant));
			pass1Candidates.Remove (coord);
			pass2Candidates.Remove (coord);
			pass3Candidates.Remove (coord);
			pass4Candidates.Remove (coord);

			var rowCandidateList = new List<Tuple<int, int>> ();
			foreach (var op in pass1Candidates) {
				if (op.Item1 != coord.Item1 && op.Item2 != coord.Item2) {
					rowCandidateList.Add (op);
				}
			}
			pass1Candidates = rowCandidateList;
			var rowCandidateList2 = new List<Tuple<int, int>> ();
			foreach (var op in pass2Candidates) {
				if (op.Item1 != coord.Item1 && op.Item2 != coord.Item2) {
					rowCandidateList2.Add (op);
				}
			}
			pass2Candidates = rowCandidateList2;
		}

		// The move is built and saved even when pointBoosts is empty.
		ThreePointSprinkleMove move = new ThreePointSprinkleMove (powerNumber, pointBoosts, game.CurrentPlayer);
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
