/*
 * Doubles the current player's next word score as a passive champion action. DoesApply always
 * reports true. PerformAction announces the effect and applies a DoubleNextWordMove for the
 * current player without saving, and only after that move coroutine has finished does it hand the
 * single announcement back through the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BoardVisualCreation;
using SimpleJSON;

public class DoubleNextWordAction : PassiveAction {
	private MoveOption bingo;

	public DoubleNextWordAction(JSONObject obj) : base (obj) {}

	new public static string TypeCode => "DoubleNextWordAction";
	public override string GetTypeCode()
	{
		return TypeCode;
	}

	public static PassiveAction Make(JSONObject obj) {
		return new DoubleNextWordAction(obj);
	}

	public override IEnumerator DoesApply (Game game, Action<bool> callback) {
		callback.Invoke (true);
		yield break;
	}

	public override IEnumerator PerformAction (Champ champ, Game game, Action<List<ActionTaken>> callback) {
		List<ActionTaken> retval = new List<ActionTaken>();
		retval.Add (new ActionTaken (powerNumber, champ, champ.champName + " says \"I'd m going to double the value for your next word!\""));

		DoubleNextWordMove move = new DoubleNextWordMove (-1, 0f, game.CurrentPlayer);
		yield return BoardMechanic.Instance.StartCoroutine (GameManager.Instance.saveStateManager.ApplyMoveNoSave (move, game));
        callback.Invoke (retval);
	}
}
