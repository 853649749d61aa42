/*
 * Highlights up to movesCount moves that each place exactly tileCount new tiles. Apply gets every
 * move option from WordFinder, sorts them with MoveOption.CompareScore, and accepts them in that
 * order, skipping any that share a cell with a move already accepted and outlining each accepted
 * range. The accepted cells are then shown with their letters or as a highlight mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class NTileDetectorHighlightEffect : Effect
{
	private int tileCount;
	private int movesCount;
	private bool showLetters;
	
	public NTileDetectorHighlightEffect(JSONObject obj)
	{
		tileCount = obj["T"];
		movesCount = obj["M"];
		// Any positive S value turns letter display on.
		showLetters = obj["S"].AsInt > 0;
	}

	public NTileDetectorHighlightEffect(int _tileCount, int _movesCount, bool _showLetters)
	{
		tileCount = _tileCount;
		movesCount = _movesCount;
		showLetters = _showLetters;
	}

	public int TileCount => tileCount;

	public int MovesCount => movesCount;

	public bool ShowLetters => showLetters;

	public static string TypeCode
	{
		get { return "NTileDetector"; }
	}

	public override string GetTypeCode()
	{
		return TypeCode;
	}

	public override JSONObject AsJSONObject
	{
		get
		{
			JSONObject ret = getBaseJson();
			ret["T"] = tileCount;
			ret["M"] = movesCount;
			ret["S"] = showLetters ? 1 : 0;
			return ret;
		}
	}

	public static Effect Make(JSONObject obj)
	{
		return new NTileDetectorHighlightEffect(obj);
	}

	public override IEnumerator Apply()
	{
		BoardMechanic.Instance.boardVisualCreation.ClearHighlight();

		Game game = GameManager.Instance.userData.currentPlayingGame;

		string[,] grid = game.GetCurrentGrid();
		Champ champ = game.LocalPlayer.Champ;
		int[,] scoreGrid = game.GetScoreGrid(champ);
		List<string> rack = game.CurrentPlayer.Rack.Letters;

		// The grid is treated as square: its first dimension sizes both axes of the work arrays.
		int boardSize = grid.GetLength(0);

		bool[,] highlight = new bool[boardSize, boardSize];
		string[,] highlightLetters = new string[boardSize, boardSize];
		bool[,] banned = new bool[boardSize, boardSize];

		for (int i = 0; i < boardSize; i++)
		{
			for (int j = 0; j < boardSize; j++)
			{
				highlight[i, j] = false;
				highlightLetters[i, j] = null;
				banned[i, j] = false;
			}
		}

		List<MoveOption> allOptions = null;

		yield return BoardMechanic.Instance.boardVisualCreation.StartCoroutine(WordFinder.FindAllMoveOptions(champ, grid, game.GetBonusTiles(), scoreGrid, game.CurrentPlayer.Rack.AvailableLetters, ret => { allOptions = ret; }));
			
		List<MoveOption> theOptions = new List<MoveOption> ();

		foreach (MoveOption m in allOptions) {
			// placedIndexes counts only the tiles the move puts down, so cells that already hold
			// letters do not count toward tileCount.
			if (m.placedIndexes.Count == tileCount) {
				theOptions.Add (m);
			}
		}

		int numMovesFound = 0;

		theOptions.Sort(MoveOption.CompareScore);

		foreach (MoveOption bestMove in theOptions)
		{
			// Stops once movesCount moves are accepted; a movesCount of 0 or less accepts none.
			if (movesCount <= numMovesFound)
			{
				break;
			}

			bool moveBanned = false;

			foreach (Tuple<int, int> c in bestMove.range.Coordinates)
			{
				if (banned[c.Item1, c.Item2])
				{
					moveBanned = true;
				}
			}

			if (moveBanned)
			{
				continue;
			}

			int index = 0;
			foreach (Tuple<int, int> c in bestMove.range.Coordinates)
			{
				highlight[c.Item1, c.Item2] = true;
				highlightLetters[c.Item1, c.Item2] = bestMove.word.Substring(index, 1);

				// Only the move's own cells are banned, not their neighbours, so accepted moves
				// may sit side by side but never share a cell.
				banned[c.Item1, c.Item2] = true;

				index++;

				BoardMechanic.Instance.boardVisualCreation.HintRange(bestMove.range, 0f);
			}

			// Skipped moves do not count toward movesCount.
			numMovesFound++;
		}

		if (showLetters)
		{
			for (int i = 0; i < boardSize; i++)
			{
				for (int j = 0; j < boardSize; j++)
				{
					if (!String.IsNullOrEmpty(highlightLetters[i, j]))
					{
						BoardMechanic.Instance.boardVisualCreation.HintTile(i, j, highlightLetters[i, j]);
					}
				}
			}
		} else
		{
			BoardMechanic.Instance.boardVisualCreation.HighlightTiles(highlight);
		}
	}
}
