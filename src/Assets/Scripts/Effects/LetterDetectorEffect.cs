/*
 * Highlights moves the current player's rack can form, optionally only those spanning exactly
 * letterCount cells. Apply gets every move option from WordFinder, sorts them with
 * MoveOption.CompareScore and accepts them in that order, outlining each accepted range. With
 * avoidOverlaps set, a move is skipped if any of its cells is in or next to an accepted move. The
 * accepted cells are then shown either with their letters or as a plain highlight mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class LetterDetectorEffect : Effect
{
	private int letterCount;
	private bool avoidOverlaps;
	private bool showLetters;
	
	public LetterDetectorEffect(JSONObject obj)
	{
		letterCount = obj["N"];
		// The flags are stored as integers, and any positive value means true.
		avoidOverlaps = obj["O"].AsInt > 0;
		showLetters = obj["S"].AsInt > 0;
	}
	
	public LetterDetectorEffect(int _letterCount, bool _avoidOverlaps, bool _showLetters)
	{
		letterCount = _letterCount;
		avoidOverlaps = _avoidOverlaps;
		showLetters = _showLetters;
	}

	public int LetterCount => letterCount;
	public bool AvoidOverlaps => avoidOverlaps;
	public bool ShowLetters => showLetters;

	public static string TypeCode
	{
		get { return "LetterDetector"; }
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
			ret["N"] = letterCount;
			ret["O"] = avoidOverlaps ? 1 : 0;
			ret["S"] = showLetters ? 1 : 0;
			return ret;
		}
	}

	public static Effect Make(JSONObject obj)
	{
		return new LetterDetectorEffect(obj);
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
		
		List<MoveOption> theOptions = new List<MoveOption>();

		foreach (MoveOption m in allOptions)
		{
			// A letterCount of 0 keeps every option; otherwise a range from 3 to 6 has length 4
			// and passes only when letterCount is 4.
			if ((letterCount == 0) || (((m.range.max - m.range.min) + 1) == letterCount))
			{
				theOptions.Add(m);
			}
		}

		theOptions.Sort(MoveOption.CompareScore);

		foreach (MoveOption bestMove in theOptions)
		{
			bool moveBanned = false;

			if (avoidOverlaps)
			{
				foreach (Tuple<int, int> c in bestMove.range.Coordinates)
				{
					if (banned[c.Item1, c.Item2])
					{
						moveBanned = true;
					}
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
				// When overlaps are allowed, a later move overwrites the letter of an earlier one
				// on shared cells.
				highlightLetters[c.Item1, c.Item2] = bestMove.word.Substring(index, 1);
				
				// Each accepted cell and its orthogonal neighbours inside the board are banned, so
				// later moves can neither share nor touch it; the ban is checked only when
				// avoidOverlaps is set.
				banned[c.Item1, c.Item2] = true;

				if (c.Item1 > 0)
				{
					banned[c.Item1 - 1, c.Item2] = true;
				}
				if (c.Item2 > 0)
				{
					banned[c.Item1, c.Item2 - 1] = true;
				}
				if (c.Item1 < boardSize - 1)
				{
					banned[c.Item1 + 1, c.Item2] = true;
				}
				if (c.Item2 < boardSize - 1)
				{
					banned[c.Item1, c.Item2 + 1] = true;
				}

				index++;

				BoardMechanic.Instance.boardVisualCreation.HintRange(bestMove.range, 0f);
			}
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
