/*
 * Shows a partial hint for the best play the current player can make. ComputeInternal asks
 * WordFinder for the best word and its range, picks up to tileCount of the cells the word would
 * fill, and stores one HintTileData per cell to draw. Apply draws these tiles at once, while
 * AnimateEffect redraws the ones already shown and fades in the rest; tilesAlreadyShown links the
 * two. RevealMoreLetters raises tileCount and clears hasComputed, so the next Apply or
 * AnimateEffect recomputes before drawing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class HintBestPlayEffect : Effect
{
	public WordRange range { get; private set; } // calculated when the effect is computed
	private int tileCount;
	private bool showOutline;
	
	public HintBestPlayEffect(JSONObject obj)
	{
		tileCount = obj["TC"];
		// When O compares equal to null, the outline defaults to on.
		if (obj["O"] == null)
		{
			showOutline = true;
		} else
		{
			showOutline = obj["O"];
		}
	}

	public HintBestPlayEffect(int _tileCount)
	{
		tileCount = _tileCount;
		showOutline = true;
	}
	
	public HintBestPlayEffect(int _tileCount, bool _showOutline)
	{
		tileCount = _tileCount;
		showOutline = _showOutline;
	}

	public int TileCount => tileCount;

	public static string TypeCode
	{
		get { return "HintBestPlayEffect"; }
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
			ret["TC"] = tileCount;
			ret["O"] = showOutline;
			return ret;
		}
	}

	public static Effect Make(JSONObject obj)
	{
		return new HintBestPlayEffect(obj);
	}

	/// <summary>
	/// index holds the absolute row or column position along the range, from range.min to
	/// range.max, not the offset within the word; tilesAlreadyShown is keyed by it.
	/// </summary>
	private class HintTileData
	{
		public int index;
		public int row;
		public int column;
		public string letter;

		public HintTileData(int r, int c, string l, int i)
		{
			row = r;
			column = c;
			letter = l;
			index = i;
		}
	}

	private List<HintTileData> tilesToShow;
	private List<int> tilesAlreadyShown = new List<int>();

	public void RevealMoreLetters(int n)
	{
		// The new count only takes effect after recomputation, which Apply and AnimateEffect run
		// because hasComputed is now false.
		tileCount += n;
		hasComputed = false;
	}

	System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

	protected override IEnumerator ComputeInternal()
	{
		sw.Reset();
		sw.Start();

		Game game = GameManager.Instance.userData.currentPlayingGame;

		Tuple<Tuple<WordRange, string>, int> bestOption = null;
		
		// The callback stores the search result, which is read only after the yield returns.
		yield return BoardMechanic.Instance.StartCoroutine(WordFinder.findBestWordOption(game.GetCurrentGrid(), game.GetBonusTiles(), game.GetScoreGrid(game.CurrentPlayer.Champ), game.CurrentPlayer.Rack.AvailableLetters, game.CurrentPlayer.Champ, ret => { bestOption = ret; }));

		range = bestOption.Item1.Item1;
		string word = bestOption.Item1.Item2;

		string[,] grid = game.GetCurrentGrid();

		List<int> placedIndexes = new List<int>();

		int index = 0;

		// Collects offsets within the range, starting at 0 for the first cell, whose grid cell is
		// still empty, meaning the word places a tile there.
		foreach (Tuple<int, int> c in range.Coordinates)
		{
			// are we placing down this tile?
			if (String.IsNullOrEmpty(grid[c.Item1, c.Item2]))
			{
				placedIndexes.Add(index);
			}

			index++;
		}


		List<int> indexes = new List<int>();
		List<Tuple<int, int>> sorter = new List<Tuple<int, int>>();

		foreach (int i in placedIndexes)
		{
			// Prefer blanks first
			string letter = word.Substring(i, 1);

			int priority;

			// A letter equal to its upper-case form gets 1000 plus its offset, which ranks it
			// first while ten times a letter score plus the offset stays below 1000; otherwise a
			// letter scoring 3 at offset 2 gets 32.
			if (letter == letter.ToUpper())
			{
				priority = 1000 + i;
			} else
			{
				int value = GameManager.Instance.designInformation.GetLetterScore(letter);
				priority = (value * 10) + i;
			}

			indexes.Add(i);
			sorter.Add(new Tuple<int, int>(priority, i));
		}

		// Randomly swaps entries before the sort, which can change the order of entries with equal
		// priority.
		for (int i = 1; i < sorter.Count; i++)
		{
			if (sorter[i] != null)
			{
				int x = UnityEngine.Random.Range(0, i);
				Tuple<int, int> tmp = sorter[i];
				sorter[i] = sorter[x];
				sorter[x] = tmp;
			}
		}

		// Sorts by descending priority, so the first tileCount entries are the cells to reveal; if
		// tileCount exceeds the placed tiles, all of them are revealed.
		sorter.Sort((a, b) => { return -a.Item1.CompareTo(b.Item1); });

		List<int> lettersToShow = new List<int>();

		for (int i = 0; i < tileCount; i++)
		{
			if (i >= sorter.Count)
			{
				break;
			}

			lettersToShow.Add(sorter[i].Item2);
		}

		tilesToShow = new List<HintTileData>();

		int letterIndex = 0;
		// Walks every cell of the range. Occupied cells show their existing letter, chosen empty
		// cells show the word letter at the same offset, and other cells get a space. letterIndex
		// counts every cell, so the word spans the whole range.
		for (int i = range.min; i < range.max + 1; i++)
		{
			int row = range.isRow ? range.rowCol : i;
			int column = range.isRow ? i : range.rowCol;
			string letter = string.Empty;

			if (game.GetCurrentGrid()[row, column] != string.Empty)
			{
				letter = game.GetCurrentGrid()[row, column];
			} else
			{
				if (lettersToShow.Contains(i - range.min))
				{
					letter = word[letterIndex].ToString();
				} else
				{
					letter = " ";
				}
			}

			// Without the outline, blank cells are dropped, so only letters are drawn.
			if ((showOutline) || (letter != " "))
			{
				tilesToShow.Add(new HintTileData(row, column, letter, i));
			}

			letterIndex++;
		}
		
		sw.Stop();

		OnComputeComplete();
	}

	public override IEnumerator Apply()
	{
		if (!hasComputed)
		{
			Compute();

			yield return new WaitUntil(() => { return hasComputed; });
		}

		tilesAlreadyShown.Clear();

		Game game = GameManager.Instance.userData.currentPlayingGame;

		foreach (HintTileData tileData in tilesToShow)
		{
			LetterTile tile = BoardMechanic.Instance.boardVisualCreation.CreateHintTile(tileData.row, tileData.column);
			tile.SetLetter(tileData.letter);
			tile.HideScore();

			if (!showOutline)
			{
				tile.animator.enabled = false;
				tile.tileObject.SetActive(false);
			}
			
			tilesAlreadyShown.Add(tileData.index);
		}

		if (showOutline)
		{
			BoardMechanic.Instance.boardVisualCreation.HintRange(range, 0f);
		}
	}

	public IEnumerator AnimateEffect()
	{
		if (!hasComputed)
		{
			Compute();

			yield return new WaitUntil(() => { return hasComputed; });
		}

		// Removes every hint tile first; the shown ones are then recreated without animation, so
		// only newly revealed tiles fade in.
		BoardMechanic.Instance.boardVisualCreation.ClearHintTiles();

		Game game = GameManager.Instance.userData.currentPlayingGame;

		// recreate the tiles that were already shown
		for (int i = 0; i < tilesToShow.Count; i++)
		{
			HintTileData tile = tilesToShow[i];

			if (tilesAlreadyShown.Contains(tile.index))
			{
				LetterTile tmpLetter = BoardMechanic.Instance.boardVisualCreation.CreateHintTile(tile.row, tile.column);
				tmpLetter.SetLetter(tile.letter);
				tmpLetter.HideScore();

				if (!showOutline)
				{
					tmpLetter.animator.enabled = false;
					tmpLetter.tileObject.SetActive(false);
				}
			}
		}

		string animName = "HighlightFadeLetterIn";

		// add the remaining tiles
		for (int i = 0; i < tilesToShow.Count; i++)
		{
			HintTileData tile = tilesToShow[i];

			if (tilesAlreadyShown.Contains(tile.index))
			{
				continue;
			}

			LetterTile tmpLetter = BoardMechanic.Instance.boardVisualCreation.CreateHintTile (tile.row, tile.column);
			tmpLetter.SetLetter (tile.letter);
			tmpLetter.HideScore ();
			tmpLetter.tileObject.SetActive (false);
			tmpLetter.letter.gameObject.SetActive (false);

			// Each new tile except the last starts its fade and waits 0.2 seconds to stagger them;
			// the last is awaited until its animation ends, so the outline follows it.
			if (i == tilesToShow.Count - 1)
			{
				yield return new PlayAndWaitForAnimation(tmpLetter.animator, animName);
			} else
			{
				tmpLetter.animator.Play(animName);
				yield return new WaitForSeconds(.2f);
			}

			tilesAlreadyShown.Add(tile.index);
		}

		if (showOutline)
		{
			BoardMechanic.Instance.boardVisualCreation.HintRange(range, 0.4f);
			yield return new WaitForSeconds(0.4f);
		}
	}
}
