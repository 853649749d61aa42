/*
 * Passive champ action that adds a fixed score bonus to one randomly chosen square where the
 * current player could legally place a tile. DoesApply and PerformAction both run the word
 * finder's legal-placement search as a coroutine on the BoardMechanic instance. The search reads
 * the current grid, the bonus tiles, the current champ's score grid and the rack. DoesApply
 * reports whether any such square exists. PerformAction collects them all, picks one, and applies
 * a SquareBoostMove without saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BoardVisualCreation;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class AddValueToReachableTileAction : PassiveAction
{
    private int value;

    public AddValueToReachableTileAction(JSONObject obj) : base (obj) {
        // Bonus added to the chosen square, read as an int from the "Value" key.
        this.value = obj["Value"].AsInt;
    }

    new public static string TypeCode => "AddValueToReachableTileAction";
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static PassiveAction Make(JSONObject obj) {
        return new AddValueToReachableTileAction(obj);
    }

    public override IEnumerator DoesApply (Game game, Action<bool> callback) {
        bool[,] tilesToHighlight = null;
        // The search fills tilesToHighlight only through the callback, so the array is read only
        // after this yield returns.
        yield return BoardMechanic.Instance.StartCoroutine (WordFinder.FindLegalTilePlacements (game.GetCurrentGrid(), GameManager.Instance.userData.currentPlayingGame.GetBonusTiles (), game.GetScoreGrid (game.CurrentPlayer.Champ), game.CurrentPlayer.Rack.Letters, (ret) => { tilesToHighlight = ret; }, 0));
        bool any = false;
        // The !any guard in both loops stops the scan at the first reachable square.
        for (int i = 0; i < game.BoardHeight && !any; i++) {
            for (int j = 0; j < game.BoardWidth && !any; j++) {
                any = tilesToHighlight [i, j];
            }
        }
        callback.Invoke(any);
    }

    public override IEnumerator PerformAction (Champ champ, Game game, Action<List<ActionTaken>> callback) {
        List<ActionTaken> retval = new List<ActionTaken>();
        retval.Add (new ActionTaken (powerNumber, champ, champ.champName + " says \"I added +" + value + " to a reachable square for you!\""));

        SpecialBoardTileType[,] bonusTiles = GameManager.Instance.userData.currentPlayingGame.GetBonusTiles ();
        string[,] grid = game.GetCurrentGrid();
        int[,] scoreGrid = game.GetScoreGrid (game.CurrentPlayer.Champ);
		SpecialBoardTileType[,] bonuses = game.GetBonusTiles();
		List<string> rack = game.CurrentPlayer.Rack.Letters;
        bool[,] tilesToHighlight = null;
        yield return BoardMechanic.Instance.StartCoroutine (WordFinder.FindLegalTilePlacements (grid, bonusTiles, scoreGrid, rack, (ret) => { tilesToHighlight = ret; }, 0));
        List<Tuple<int, int>> coords = new List<Tuple<int, int>> ();
        for (int i = 0; i < game.BoardHeight; i++) {
			for (int j = 0; j < game.BoardWidth; j++) {
				if (tilesToHighlight [i, j]) {
					coords.Add (new Tuple<int, int> (i, j));
				}
			}
		}

        // Unity's integer Random.Range excludes its upper bound, so every collected square is
        // equally likely. With three squares it draws index 0, 1 or 2.
        Tuple<int, int> chosen = coords[UnityEngine.Random.Range(0, coords.Count)];
        SquareBoostMove move = new SquareBoostMove (-1, game.CurrentPlayer, chosen.Item1, chosen.Item2, value);
        yield return BoardMechanic.Instance.StartCoroutine (GameManager.Instance.saveStateManager.ApplyMoveNoSave (move, game));
        callback.Invoke (retval);
    }
}
