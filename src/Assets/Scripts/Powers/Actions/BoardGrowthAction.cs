/*
 * Adds a bonus square to the board as a passive champion action. DoesApply looks up a random empty
 * tile that has no bonus and keeps it in coords. PerformAction then builds a BoardGrowthMove on
 * that tile with a special tile type and applies it without saving, so DoesApply must run first on
 * the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class BoardGrowthAction : PassiveAction
{
    private Tuple<int, int> coords;

    public BoardGrowthAction(JSONObject obj) : base (obj) {
    }

    new public static string TypeCode => "BoardGrowthAction";
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static PassiveAction Make(JSONObject obj) {
        return new BoardGrowthAction(obj);
    }

    public override IEnumerator DoesApply (Game game, Action<bool> callback) {
        bool bonusApplies = true;
        try {
            // Any exception from the lookup is caught and reported as false instead of escaping
            // the coroutine.
            coords = game.GetRandomEmptyNoBonusBoardTile ();
        } catch (Exception) {
            bonusApplies = false;
        }
        callback.Invoke (bonusApplies);
        yield break;
    }

    public override IEnumerator PerformAction (Champ champ, Game game, Action<List<ActionTaken>> callback) {
        List<ActionTaken> retval = new List<ActionTaken>();
        retval.Add (new ActionTaken (powerNumber, champ, champ.champName + " says \"I added a bonus square for you!\""));

        List<SpecialBoardTileType> tileTypes = DesignInformation.GetAllSpecialBoardTileTypes();
        // None and CN are removed so the new tile never gets either type.
        tileTypes.Remove (SpecialBoardTileType.None);
        tileTypes.Remove (SpecialBoardTileType.CN);
        SpecialBoardTileType newType = tileTypes [UnityEngine.Random.Range (0, tileTypes.Count - 1)];
        BoardGrowthMove move = new BoardGrowthMove (-1, coords.Item1, coords.Item2, newType, game.CurrentPlayer);
        yield return BoardMechanic.Instance.StartCoroutine (GameManager.Instance.saveStateManager.ApplyMoveNoSave (move, game));
        callback.Invoke (retval);
    }
}
