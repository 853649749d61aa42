/*
 * Holds one player's tiles in three parallel lists, all indexed by rack index: the letter, the
 * board cell (row, column) it is proposed for, and the slot it is drawn in on the rack, where -1
 * means the tile is lifted onto the board. addProposedMove, RemoveProposedLetter and ClearProposal
 * keep these lists consistent, using FindUnusedRackPosition to hand back free slots, and then call
 * player.UpdateProposedMove. A blank is stored as " ", and a chosen letter on a blank is
 * uppercase. Returning such a tile resets it to " ", and saving writes it as " ". Scores are sums
 * of GetPointsForRackIndex.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;
using SimpleJSON;
using UnityEngine;

public class Rack
{
    private List<String> letters;
    private List<Tuple<int, int>> proposal;
    /// <summary>
    /// Slot each tile is drawn in, or -1 while that tile sits in a proposal; slots held by
    /// non-negative entries are taken.
    /// </summary>
    private List<int> displayRackPosition;
    private Player player;
    private Tuple<int, int> highlightRange;

    /// <summary>
    /// Every slot starts with no letter and no proposal, drawn in its own position, so slot i shows
    /// rack index i.
    /// </summary>
    public Rack(Player _player)
    {
        player = _player;
        letters = new List<string>();
        proposal = new List<Tuple<int, int>>();
        displayRackPosition = new List<int>();

        int rackSize = player.Game.RackSize;
        for (int i = 0; i < rackSize; i++) {
            letters.Add(null);
            proposal.Add(null);
            displayRackPosition.Add(i);
        }
    }

    /// <summary>
    /// The lists are new, so changes to this rack do not alter the source's lists; the highlight
    /// range gets its own tuple.
    /// </summary>
    public Rack(Rack rack)
    {
        player = rack.Player;
        letters = new List<string>(rack.letters);
        proposal = new List<Tuple<int, int>>(rack.proposal);
        displayRackPosition = new List<int>(rack.displayRackPosition);
        highlightRange = rack.highlightRange == null ? null : new Tuple<int, int>(rack.highlightRange.Item1, rack.highlightRange.Item2);
    }


	/// <summary>
	/// Letters are lowercased on load, and the rest of the rack is padded with null slots up to the
	/// game's rack size. A saved " " stays " ", so it loads as a blank.
	/// </summary>
	public Rack(JSONObject obj, Player _player) {
		player = _player;
		letters = new List<string>();
		proposal = new List<Tuple<int, int>>();
		displayRackPosition = new List<int>();

		var letterArray = obj["Letters"].AsArray;
		foreach (var letter in letterArray) {
			letters.Add(letter.Value.ToLower());
			proposal.Add(null);
			// Adding the current count gives the identity order 0, 1, 2, … for the loaded letters.
			displayRackPosition.Add(displayRackPosition.Count);
		}

		int rackSize = player.Game.RackSize;
		for (int i = letters.Count; i < rackSize; i++) {
			letters.Add(null);
			proposal.Add(null);
			displayRackPosition.Add(i);
		}
	}


    public Player Player
    {
        get { return player; }
    }

	public List<String> Letters {
		get { return letters; }
	}
    public List<Tuple<int, int>> ProposedMove
    {
        get { return proposal; }
    }
    public List<int> DisplayRackPosition
    {
        get { return displayRackPosition; }
    }

    public Tuple<int, int> HighlightRange
    {
        get { return highlightRange; }
        set { highlightRange = value; }
    }

    public override String ToString()
    {
        string ret = "[";
        foreach (var item in letters) {
            ret += item + ", ";
        }
        ret += "]";
        return ret;
    }

    /// <summary>
    /// True when every slot is null, which also holds for a rack with zero slots.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            for (int i = 0; i < letters.Count; i++)
            {
                if (letters[i] != null)
                {
                    return false;
                }
            }
            return true;
        }
    }

	/// <summary>
	/// Non-null letters in rack-index order, including tiles currently proposed on the board; for
	/// example ["a", null, "b"] gives ["a", "b"].
	/// </summary>
	public List<string> AvailableLetters {
		get {
			List<string>
				ret = new List<string> ();
				for (int i = 0; i < letters.Count; i++) {
					if (letters[i] != null) {
						ret.Add (letters[i]);
					}
				}
				return ret;
		}
	}

	/// <summary>
	/// Sums GetPointsForRackIndex over occupied slots only, each with the default tile type None.
	/// </summary>
	public int GetPointsToSubtract {
		get
		{
			int pointsToSubtract = 0;
			for (int i = 0; i < letters.Count; i++) {
				if (letters[i] != null) {
					pointsToSubtract += GetPointsForRackIndex (i);
				}
			}
			return pointsToSubtract;
		}
	}

	/// <summary>
	/// Null slots are dropped, so the array is compacted, and any letter that differs from its
	/// lowercase form is saved as " ". For example ["a", "Q", null] saves as ["a", " "].
	/// </summary>
	public SimpleJSON.JSONObject AsJSONObject {
		get {
			SimpleJSON.JSONObject ret = new SimpleJSON.JSONObject ();

			JSONArray letterArray = new JSONArray ();
			foreach (var letter in letters) {
				if (letter != null) {
					if (letter.ToLower () != letter) {
						letterArray.Add (" ");
					} else {
						letterArray.Add (letter);
					}
				}
			}
			ret ["Letters"] = letterArray;
			return ret;
		}
	}

    /// <summary>
    /// Setting the display slot to -1 frees it, so FindUnusedRackPosition can hand it to a tile
    /// coming back.
    /// </summary>
    public void addProposedMove(int rackIndex, Tuple<int, int> proposedLocation)
    {
        proposal[rackIndex] = proposedLocation;
        if(DesignInformation.debugDisplayPlacement) {
        }
        displayRackPosition[rackIndex] = -1;
        if(DesignInformation.debugDisplayPlacement) {
            string displayString = string.Empty;
            for (int i = 0; i < player.Game.RackSize; i++) {
                displayString += DisplayRackPosition[i] + " ";
            }
        }
        player.UpdateProposedMove();
    }

	public void chooseLetterForBlank(int rackIndex, string letter) {
        letters[rackIndex] = letter;
    }


    public void ReplaceLetter(int rackIndex, string letter)
    {
        letters [rackIndex] = letter;
    }

	/// <summary>
	/// For each turn, proposes the first unproposed slot whose letter matches. An uppercase turn
	/// letter is matched against a blank " ", which then takes the uppercase letter. Turns with no
	/// match are skipped.
	/// </summary>
	public void MoveTilesOnRack(NormalMove move) {
		foreach (var turn in move.getTurns()) {
			bool foundNewLetter = false;
			for (int i = 0; i < letters.Count; i++) {
				string letter = turn.letter;
				bool isChooseForMe = false;
				if(letter == letter.ToUpper()) {
					isChooseForMe = true;
					letter = " ";
				}
				// Checking proposal[i] == null stops one tile from being used for two turns, and
				// the break stops one turn from taking two tiles.
				if (letter == letters[i] && proposal[i] == null) {
					if (isChooseForMe) {
						chooseLetterForBlank (i, turn.letter);
					}
					addProposedMove (i, new Tuple<int, int> (turn.r, turn.c));
					foundNewLetter = true;
					break;
				}
			}
		}
	}

    /// <summary>
    /// Returned tiles get display slots one at a time. Each call to FindUnusedRackPosition sees the
    /// slots already handed out, so earlier rack indices take lower free slots. For example, with
    /// positions [0, -1, 1, -1] index 1 gets 2 and index 3 gets 3.
    /// </summary>
    public void ClearProposal()
    {
        for (int i = 0; i < proposal.Count; i++) {
            if (proposal[i] != null) {
                proposal[i] = null;

                //Find the next open position on the rack to insert this letter back into the empty space. IMPORTANT, do NOT call GetRackPositions inside this loop because we want to calculate freeSlots off current positions before owner updates positions
                displayRackPosition[i] = FindUnusedRackPosition();

                // Null letters are skipped here, which lets RemoveProposedLetters null a letter
                // before calling this method.
                if (letters[i] != null && letters[i].ToLower() != letters[i])
                {
                    letters[i] = " ";
                }
            }
        }
        player.UpdateProposedMove();
    }

    // returns on openIndex to put a tile into
    // does not take into account the proposed medals, strickly where the rack should be
    public int FindUnusedRackPosition() {
        // Marks each slot open, closes those held by a non-negative display position, and returns
        // the lowest open one. Lifted tiles (-1) hold no slot. For example, size 3 with [2, -1, 0]
        // returns 1. If no tile is lifted, every slot is taken and the method throws.
        List<bool> openPositions = new List<bool>();
        for (int i = 0; i < player.Game.RackSize; i++) {
            openPositions.Add(true);
        }

        for (int i = 0; i < player.Game.RackSize; i++) {
            if (displayRackPosition[i] >= 0) {
                openPositions[displayRackPosition[i]] = false;
            }
        }

        for (int i = 0; i < player.Game.RackSize; i++) {
            if (openPositions[i]) {
                return i;
            }
        }

        throw new Exception("No unused Rack Position");
    }



    public void RemoveProposedLetter(int rackIndex)
    {
        proposal[rackIndex] = null;

        //if not already proposed somewhere else start the animation to reset the tile position
        if (displayRackPosition[rackIndex] >= 0) {
            // Returning here also skips the blank reset and the player.UpdateProposedMove call
            // below.
            return;
        }

        int index = FindUnusedRackPosition();

        if(DesignInformation.debugDisplayPlacement) {
        }
        //Set the letter to go back to the open position on the rack to it's original locatin
        displayRackPosition[rackIndex] = index;

        if(DesignInformation.debugDisplayPlacement) {
            string displayString = string.Empty;
            for (int i = 0; i < player.Game.RackSize; i++) {
                displayString += DisplayRackPosition[i] + " ";
            }
        }

        // Expects a letter at rackIndex, since ToLower is called on it.
        if (letters[rackIndex].ToLower() != letters[rackIndex]) {
            letters[rackIndex] = " ";
        }
        player.UpdateProposedMove();
    }

    public bool HasProposedAnything()
    {
        for (int i = 0; i < proposal.Count; i++) {
            if (proposal[i] != null) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only runs when nothing is proposed, and it swaps display slots, not letters. Each visited
    /// index swaps with a random strictly earlier index, because Random.Range with int arguments
    /// excludes its upper bound. Only indices below the count of non-null letters are visited.
    /// </summary>
    public void Shuffle()
    {
        int availableCount = AvailableLetters.Count;
        for (int i = 0; i < proposal.Count; i++) {
            if (proposal[i] != null) {
                return;
            }
        }

        for (int i = 1; i < availableCount; i++) {
            var letterAtIndex = letters[i];
            if (letterAtIndex == null) {
                continue;
            }

            int randomIndex = UnityEngine.Random.Range(0, i);
            int old = displayRackPosition[i];

            displayRackPosition[i] = displayRackPosition[randomIndex];
            displayRackPosition[randomIndex] = old;
        }
    }

    /// <summary>
    /// Rebuilds letter order from the UI. Each occupied UI slot takes the rackIndex of a UI letter
    /// within 1 world unit of it, with the last match winning. Unmatched slots (-1) are then moved
    /// to the end, letters are rewritten in that order, and display positions reset to identity.
    /// newOrdering needs at least letters.Count entries.
    /// </summary>
    public void ForceSyncAndCompressRack(BoardRack visualRack) {
        for (int i = 0; i < proposal.Count; i++) {
            if (proposal[i] != null) {
                return;
            }
        }

        var rackPositions = visualRack.GetRackPositions();
        if (rackPositions.Count == 0) {
            return;
        }
        var uiLetters = visualRack.GetCurrentLetters();

        List<int> newOrdering = new List<int>();
        for (int i = 0; i < rackPositions.Count; i++) {
            newOrdering.Add(-1);
            if (rackPositions[i].isAvailable) {
                continue;
            }
            for (int j = 0; j < uiLetters.Count; j++) {
                float dist = Vector3.Distance(uiLetters[j].transform.position, rackPositions[i].position);
                if (dist < 1) {
                    newOrdering[i] = uiLetters[j].rackIndex;
                }
            }
        }

        int numLetters = letters.Count;

        // Each -1 swaps with the next filled entry, and the loop stops once none remain. For
        // example, [-1, 2, -1, 0] becomes [2, -1, -1, 0], then [2, 0, -1, -1], and letters become
        // [old[2], old[0], null, null].
        for (int i = 0; i < numLetters; i++) {
            if (newOrdering[i] == -1) {
                int j = i + 1;
                for (; j < numLetters; j++) {
                    if (newOrdering[j] != -1) {
                        int tmp = newOrdering[j];
                        newOrdering[j] = newOrdering[i];
                        newOrdering[i] = tmp;
                        break;
                    }
                }
                if (j == numLetters) {
                    break;
                }
            }
        }


        // The snapshot is needed because letters is overwritten in place while being read from
        // arbitrary old indices.
        List<string> oldLetters = new List<string>(letters);

        for (int i = 0; i < numLetters; i++) {
            displayRackPosition[i] = i;
            if (newOrdering[i] == -1) {
                letters[i] = null;
            } else {
                letters[i] = oldLetters[newOrdering[i]];
            }
        }
    }

	public void forceSetDisplayRackPosition(int displayPosition, int rackIndex) {
        displayRackPosition[rackIndex] = displayPosition;
    }

    /// <summary>
    /// Succeeds only if newLetters holds exactly the current letters, nulls included, in any order.
    /// For example, [a, b, null] accepts [b, null, a]. On any mismatch the original list is
    /// restored and the method returns false. On success letters is a new list object, and
    /// proposals and display slots are not changed.
    /// </summary>
    public bool SetLetters(List<String> newLetters)
    {
        List<String> tempLetters = new List<string>(letters);
        List<String> orgLetters = letters;
        letters = new List<string>();
        foreach (var item in newLetters) {
            if (tempLetters.Contains(item)) {
                letters.Add(item);
                tempLetters.Remove(item);
            }
            else {
                letters = orgLetters;
                return false;
            }
        }

        if (tempLetters.Count > 0) {
            letters = orgLetters;
            return false;
        }

        return true;
    }

    /// <summary>
    /// The passive power may replace the base letter score for the given tile type. The rack boost
    /// for the index is added after that, so the passive never sees it. For example, a base of 3
    /// that the passive turns into 6, plus a boost of 2, gives 8.
    /// </summary>
    public int GetPointsForRackIndex(int i, SpecialBoardTileType tileType = SpecialBoardTileType.None)
    {
		String letter = letters[i];
		int letterPoints = GameManager.Instance.designInformation.GetLetterScore(letter);

        var rackBoost = this.Player.Game.GetBoostPointsForIndex(i);

        var passive = this.Player.Champ.passivePower;
        if(passive != null) {
            letterPoints = passive.GetPointsForLetter(letter, letterPoints, true, tileType);
        }

        letterPoints += rackBoost;

        return letterPoints;
    }

    /// <summary>
    /// Unlike GetPointsToSubtract, every slot is scored, including empty ones, whose null letter is
    /// passed to the scoring calls.
    /// </summary>
    public int RackScore
    {
        get
        {
            int ret = 0;
            for (int i = 0; i < letters.Count; i++) {
                ret += GetPointsForRackIndex(i);
            }
            return ret;
        }
    }
    /// <summary>
    /// Fills null slots in index order until the list runs out, and the parameter shadows the
    /// proposal field. For example, [a, null, b, null] with [x, y, z] becomes [a, x, b, y], and z
    /// is unused.
    /// </summary>
    public void ApplyProposal(List<string> proposal)
    {
        var spot = 0;
        for (int i = 0; i < Letters.Count; i++) {
            if (Letters[i] == null && spot < proposal.Count) {
                Letters[i] = proposal[spot];
                spot++;
            }
        }
    }
    /// <summary>
    /// Letters are nulled first, so ClearProposal still sees the proposals and frees their display
    /// slots, but skips the blank reset.
    /// </summary>
    public void RemoveProposedLetters()
    {
        for (int i = 0; i < Letters.Count; i++) {
            //remove the tiles that have not been placed in this player round
            if (ProposedMove[i] != null) {
                Letters[i] = null;
            }
        }
        this.ClearProposal();
    }

}
