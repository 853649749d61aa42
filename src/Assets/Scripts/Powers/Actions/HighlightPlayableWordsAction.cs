/*
 * Highlights words the current player can play, as a passive champion action configured from JSON.
 * The constructor reads Message and MaxWordsShown, and DoesApply always reports true.
 * PerformAction announces the configured message and applies a HighlightPlayableMovesMove limited
 * by maxWordsShown without saving, then invokes the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BoardVisualCreation;
using SimpleJSON;

public class HighlightPlayableWordsAction : PassiveAction
{
	private string message;
	private int maxWordsShown;

	public HighlightPlayableWordsAction(JSONObject obj) : base (obj) {
		// Uses a visible placeholder when Message is absent, so the gap shows up in the
		// announcement instead of failing.
		this.message = (obj["Message"] == null) ? "<ACTION TEXT NOT CONFIGURED>" : (string)obj["Message"];
		this.maxWordsShown = (int)obj["MaxWordsShown"];
	}

	new public static string TypeCode => "HighlightPlayableWordsAction";
	public override string GetTypeCode()
	{
		return TypeCode;
	}

	public static PassiveAction Make(JSONObject obj) {
		return new HighlightPlayableWordsAction(obj);
	}

	public override IEnumerator DoesApply (Game game, Action<bool> callback) {
		callback.Invoke (true);
		yield break;
	}

	public override IEnumerator PerformAction (Champ champ, Game game, Action<List<ActionTaken>> callback) {
		List<ActionTaken> retval = new List<ActionTaken>();
		retval.Add (new ActionTaken (powerNumber, champ, champ.champName + " says \"" + message + "!\""));

		HighlightPlayableMovesMove m = new HighlightPlayableMovesMove(-1, game.CurrentPlayer, maxWordsShown);
		yield return BoardMechanic.Instance.StartCoroutine (GameManager.Instance.saveStateManager.ApplyMoveNoSave (m, game));
        callback.Invoke (retval);
	}
}
