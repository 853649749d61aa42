/*
 * Passive champ action that adds a score boost to one letter in the current player's rack and
 * reports it as a champ message. With PreferBestOption set, the letter is drawn from those that
 * the best word found by the word finder would place on empty squares. Otherwise any available
 * rack letter is drawn at random. Either way, a BoosterMove for that rack index is applied without
 * saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BoardVisualCreation;
using SimpleJSON;

public class BoostRackLetterAction : PassiveAction
{
	private bool preferBestOption;
    private int value;

	public BoostRackLetterAction(JSONObject obj) : base (obj) {
		this.preferBestOption = obj["PreferBestOption"].AsInt > 0;
        // A missing "Value" key falls back to a boost of 1.
        this.value = obj["Value"] != null ? obj["Value"].AsInt : 1;
	}

	new public static string TypeCode => "BoostRackLetterAction";
	public override string GetTypeCode()
	{
		return TypeCode;
	}

	public static PassiveAction Make(JSONObject obj) {
		return new BoostRackLetterAction(obj);
	}

	public override IEnumerator DoesApply (Game game, Action<bool> callback) {
		callback.Invoke (true);
		yield break;
	}

	public override IEnumerator PerformAction (Champ champ, Game game, Action<List<ActionTaken>> callback) {
		List<ActionTaken> retval = new List<ActionTaken>();
		string letter;
		int rackIndex;
		if (preferBestOption) {
			List<string> letters = game.CurrentPlayer.Rack.AvailableLetters;
			Tuple<Tuple<WordRange, string>, int> bestOption = null;
			yield return BoardMechanic.Instance.StartCoroutine (WordFinder.findBestWordOption (game.GetCurrentGrid (), game.GetBonusTiles (), game.GetScoreGrid (champ), letters, champ, (ret) => { bestOption = ret; }));
			string word = bestOption.Item1.Item2;
			List<Tuple<int, int>> coords = bestOption.Item1.Item1.Coordinates;
			string[,] grid = game.GetCurrentGrid ();
			List<string> goodLetters = new List<string>();
			for (int i = 0; i < word.Length; i++) {
				// Only letters that land on empty squares come from the rack. For the word CAT
				// with its C already on the board, goodLetters becomes A and T. Each letter is
				// kept once, so every distinct letter has the same chance of being drawn.
				if (grid [coords [i].Item1, coords [i].Item2] == string.Empty) {
					string l = word.Substring (i, 1);
					if (!goodLetters.Contains (l))
						goodLetters.Add (l);
				}
			}
			// If no letter of the best word lands on an empty square, this falls back to any
			// available rack letter.
			letter = goodLetters.Count > 0 ? goodLetters [UnityEngine.Random.Range (0, goodLetters.Count)] : letters [UnityEngine.Random.Range (0, letters.Count)];
			// When the rack holds the same letter more than once, IndexOf returns the first slot
			// with that letter.
			rackIndex = letters.IndexOf (letter);
		} else {
			List<string> letters = game.CurrentPlayer.Rack.AvailableLetters;
			rackIndex = UnityEngine.Random.Range (0, letters.Count);
			letter = letters [rackIndex];
		}

        BoosterMove move = new BoosterMove (-1, game.CurrentPlayer, value, rackIndex);
        yield return BoardMechanic.Instance.StartCoroutine (GameManager.Instance.saveStateManager.ApplyMoveNoSave (move, game));
        retval.Add (new ActionTaken (powerNumber, champ, champ.champName + " says \"I added a +" + value + " to the \"" + letter + "\" in your rack!\""));
		callback.Invoke (retval);
	}
}
