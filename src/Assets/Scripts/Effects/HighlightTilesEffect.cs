/*
 * Holds a list of board coordinates as (row, column) pairs, read from and written back to a JSON
 * "Coords" array of two-element arrays. Apply waits for the base compute step if it has not run,
 * then turns the list into a row-by-column boolean mask for the board's tile highlighting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class HighlightTilesEffect : Effect
{
	private List<Tuple<int, int>> coords;

	public HighlightTilesEffect(JSONObject obj)
	{
		coords = new List<Tuple<int, int>>();
		JSONArray a = obj["Coords"].AsArray;

		// Each element must itself be an array; element 0 becomes the row and element 1 the
		// column.
		foreach (JSONArray item in a)
		{
			coords.Add(new Tuple<int, int>(item[0], item[1]));
		}
	}
	
	public HighlightTilesEffect(List<Tuple<int, int>> _coords)
	{
		coords = _coords;
	}

	public static string TypeCode
	{
		get { return "HighlightTiles"; }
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

			JSONArray coordArr = new JSONArray();

			foreach (Tuple<int, int> item in coords)
			{
				JSONArray a = new JSONArray();
				a.Add(item.Item1);
				a.Add(item.Item2);
				coordArr.Add(a);
			}

			ret["Coords"] = coordArr;

			return ret;
		}
	}

	public static Effect Make(JSONObject obj)
	{
		return new HighlightTilesEffect(obj);
	}

	public override IEnumerator Apply()
	{
		if (!hasComputed)
		{
			Compute();

			yield return new WaitUntil(() => { return hasComputed; });
		}

		Game game = GameManager.Instance.userData.currentPlayingGame;

		bool[,] tilesToHighlight = new bool[game.BoardHeight, game.BoardWidth];

		for (int i = 0; i < game.BoardHeight; i++)
		{
			for (int j = 0; j < game.BoardWidth; j++)
			{
				// Tuple equality compares values, so a fresh tuple matches a stored one;
				// coordinates outside the board never match and are ignored.
				tilesToHighlight[i, j] = coords.Contains(new Tuple<int, int>(i, j));
			}
		}

		BoardMechanic.Instance.boardVisualCreation.HighlightTiles(tilesToHighlight);
	}
}
