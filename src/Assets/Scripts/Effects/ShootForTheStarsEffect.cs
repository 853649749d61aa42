/*
 * Shows a fixed hint for a given word over a given board range, revealing only letters whose
 * offsets appear in lettersToShow. The range, word and offsets come from the constructor or from
 * JSON, and AsJSONObject writes the same keys back. Apply draws every cell of the range at once.
 * AnimateEffect fades in the revealed letters one at a time, and both end by outlining the range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ShootForTheStarsEffect : Effect
{
	public WordRange range { get; private set; }
	private string word;
	private List<int> lettersToShow;
	
	public ShootForTheStarsEffect(JSONObject obj)
	{
		word = obj["Word"];
		range = new WordRange(obj["Range"].AsObject);

		lettersToShow = new List<int>();

		JSONArray arr = obj["LettersToShow"].AsArray;

		foreach (JSONNode n in arr)
		{
			lettersToShow.Add(n.AsInt);
		}
	}

	public ShootForTheStarsEffect(WordRange _range, string _word, List<int> _lettersToShow)
	{
		range = _range;
		word = _word;
		lettersToShow = _lettersToShow;
	}

	public static string TypeCode
	{
		get { return "ShootForTheStarsEffect"; }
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
			ret["Word"] = word;
			ret["Range"] = range.AsJSONObject;

			JSONArray arr = new JSONArray();

			foreach (int i in lettersToShow)
			{
				arr.Add(i);
			}

			ret["LettersToShow"] = arr;

			return ret;
		}
	}

	public static Effect Make(JSONObject obj)
	{
		return new ShootForTheStarsEffect(obj);
	}

	public override IEnumerator Apply()
	{
		if (!hasComputed)
		{
			Compute();

			yield return new WaitUntil(() => { return hasComputed; });
		}
		
		int letterIndex = 0;
		// Occupied cells show their current letter, listed empty cells show the word letter at the
		// same offset, and the rest show a space; for a range from 3 to 7, cell 5 has offset 2 and
		// uses word[2].
		for (int i = range.min; i < range.max + 1; i++)
		{
			int row = range.isRow ? range.rowCol : i;
			int column = range.isRow ? i : range.rowCol;

			LetterTile tmpLetter = BoardMechanic.Instance.boardVisualCreation.CreateHintTile(row, column);

			Game game = GameManager.Instance.userData.currentPlayingGame;

			if (game.GetCurrentGrid()[row, column] != string.Empty)
			{
				tmpLetter.SetLetter(game.GetCurrentGrid()[row, column]);
			} else
			{
				if (lettersToShow.Contains(i - range.min))
				{
					tmpLetter.SetLetter(word[letterIndex].ToString());
				} else
				{
					tmpLetter.SetLetter(" ");
				}
			}
			
			// Turning off the animator and the tile object makes the letter appear without playing
			// an animation.
			tmpLetter.animator.enabled = false;
			tmpLetter.HideScore();
			tmpLetter.tileObject.gameObject.SetActive(false);

			letterIndex++;
		}

		BoardMechanic.Instance.boardVisualCreation.HintRange(range, 0f);
	}

	public IEnumerator AnimateEffect()
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		
		int letterIndex = 0;
		for (int i = range.min; i < range.max + 1; i++, letterIndex++)
		{
			int row = range.isRow ? range.rowCol : i;
			int column = range.isRow ? i : range.rowCol;

			// Only listed empty cells are animated. letterIndex still advances for skipped cells
			// through the for clause, which keeps the word and range offsets aligned.
			if (game.GetCurrentGrid()[row, column] != string.Empty)
			{
				continue;
			}

			if (!lettersToShow.Contains(i - range.min))
			{
				continue;
			}
			
			LetterTile tmpLetter = BoardMechanic.Instance.boardVisualCreation.CreateHintTile (row, column);
			tmpLetter.SetLetter(word[letterIndex].ToString());
			tmpLetter.HideScore ();
			tmpLetter.tileObject.SetActive (false);
			tmpLetter.letter.gameObject.SetActive (false);

			yield return new PlayAndWaitForAnimation(tmpLetter.animator, "HighlightFadeLetterIn");
		}

		BoardMechanic.Instance.boardVisualCreation.HintRange(range, 0.4f);
		yield return new WaitForSeconds(0.4f);
	}
}
