/*
 * Configurable move choice for a computer opponent, read from JSON and run as a coroutine by
 * GetMove. GetMove first sets a score window, which the nested RubberbandSettings can shift
 * according to the score gap between the local and remote players. It then collects candidates
 * from WordFinder into two static lists: options that meet every limit, and looser fallbacks. The
 * preferred non-empty list is sorted by points, and GetRandomIndex draws an index biased toward
 * its middle. The chosen word is mapped onto rack slots as a NormalMove; when both lists are
 * empty, a PassMove is reported instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class AITurnLogic
{
    /// <summary>
    /// Absent keys leave 0 as a lower bound and int.MaxValue as an upper bound, so nothing is
    /// restricted. The min/max tiles pair filters only fallback options; the desired pair and
    /// maxCrosswords filter preferred options.
    /// </summary>
    private int minTilesPlaced;
    private int maxTilesPlaced = int.MaxValue;

    private int desiredTilesMin;
    private int desiredTilesMax = int.MaxValue;

    private int maxCrosswords = int.MaxValue;

    /// <summary>
    /// Null when the JSON has no Settings object; in that case the score window stays 0 to 1000.
    /// </summary>
    private RubberbandSettings rubberband = null;

    /// <summary>
    /// Read from Difficulty and 0 when absent; GetMove does not read it.
    /// </summary>
    public int difficulty { get; private set; }

    public AITurnLogic(JSONObject obj)
    {
        if (obj["MinTilesPlaced"] != null)
        {
            minTilesPlaced = obj["MinTilesPlaced"].AsInt;
        }

        if (obj["MaxTilesPlaced"] != null)
        {
            maxTilesPlaced = obj["MaxTilesPlaced"].AsInt;
        }

        if (obj["DesiredTilesMin"] != null)
        {
            desiredTilesMin = obj["DesiredTilesMin"].AsInt;
        }

        if (obj["DesiredTilesMax"] != null)
        {
            desiredTilesMax = obj["DesiredTilesMax"].AsInt;
        }

        if (obj["MaxCrosswords"] != null)
        {
            maxCrosswords = obj["MaxCrosswords"].AsInt;
        }

        if (obj["Settings"] != null)
        {
            rubberband = new RubberbandSettings(obj["Settings"].AsObject);
        }

        if (obj["Difficulty"] != null)
        {
            difficulty = obj["Difficulty"].AsInt;
        }
    }

    /// <summary>
    /// Shared by every instance and cleared at the start of each GetMove. The callback fills them
    /// while the search coroutine runs, and they are read only after it finishes.
    /// </summary>
    static List<MoveOption> valid = new List<MoveOption>();
    static List<MoveOption> fallback = new List<MoveOption>();
    public IEnumerator GetMove(Player player, System.Action<Move> callback)
    {
        Game game = player.Game;
        string[,] grid = game.GetCurrentGrid();
        Champ champ = game.LocalPlayer.Champ;

        int scoreRangeMin = 0;
        int scoreRangeMax = 1000;

        if (rubberband != null)
        {
            scoreRangeMin = rubberband.minScore;
            scoreRangeMax = rubberband.maxScore;
            bool foundMatch = false;
            if (rubberband.boostToCompete)
            {
                // Boost example with MinScore 10, MaxScore 20 and multiplier 2: a local lead of 15
                // exceeds 10, so the window becomes 20..30 with the same width. The second check
                // compares the lead with the new top of 30; a lead of 35 would double it to 60.
                int scoreDiff = scoreRangeMax - scoreRangeMin;
                if (game.LocalPlayer.Score - game.RemotePlayer.Score > scoreRangeMin)
                {
                    scoreRangeMin = (int)(scoreRangeMin * rubberband.boostMultiplier);
                    scoreRangeMax = scoreRangeMin + scoreDiff;
                }

                if (game.LocalPlayer.Score - game.RemotePlayer.Score > scoreRangeMax)
                {
                    scoreRangeMax = (int)(scoreRangeMax * rubberband.boostMultiplier);
                }
            }


            if (!foundMatch)
            {
                // Slow example: with the remote player ahead and a multiplier of 0.5, a 10..20
                // window scales to 5..10.
                if (rubberband.slowToCompete)
                {
                    int scoreDiff = scoreRangeMax - scoreRangeMin;
                    if (game.RemotePlayer.Score > game.LocalPlayer.Score)
                    {
                        scoreRangeMin = (int)(scoreRangeMin * rubberband.slowMultiplier);
                        scoreRangeMax = (int)(scoreRangeMax * rubberband.slowMultiplier);
                    }
                }
            }
        }

        valid.Clear();
        fallback.Clear();

        DictionaryWordCheck dwc = DictionaryWordCheck.Instance;

        yield return WordFinder.Instance.StartCoroutine(WordFinder.IterateAllMoveOptions(
            champ,
            grid,
            game.GetBonusTiles(),
            game.GetScoreGrid(champ),
            game.CurrentPlayer.Rack.AvailableLetters,
            (MoveOption option) =>
            {
                // Words outside the dictionary short list are dropped before any other check.
                if (dwc.IsInShortList(option.word))
                {
                    bool scoreInRange = option.points >= scoreRangeMin && option.points <= scoreRangeMax;
                    int wordLen = option.word.Length;
                    // Both length limits are compared with the full word length.
                    bool wordLengthMatches = wordLen >= desiredTilesMin && wordLen <= desiredTilesMax;
                    bool crosswordsAllow = option.crosswordCount <= maxCrosswords;

                    if (scoreInRange && wordLengthMatches && crosswordsAllow)
                    {
                        valid.Add(option);
                    }
                    else if (valid.Count == 0 && option.points <= scoreRangeMax && wordLen >= minTilesPlaced && wordLen <= maxTilesPlaced)
                    {
                        // Fallbacks are gathered only until the first preferred option appears.
                        // They must stay at or below the window top and within the tile limits,
                        // with no lower score bound and no crossword check. Fallbacks gathered
                        // earlier are ignored once any preferred option exists.
                        fallback.Add(option);
                    }
                }
            },
            () =>
            {
                
            }));

        // Starts with no word, which leads to the pass below when both lists are empty.
        MoveOption toUse = new MoveOption();

        if (valid.Count > 0)
        {
            // Ascending points let the middle-biased index favour mid-scoring options over the
            // extremes.
            valid = valid.OrderBy(o => o.points).ToList();
            int i = GetRandomIndex(valid.Count - 1);
            toUse = valid[i];
        }
        else if (fallback.Count > 0)
        {
            fallback = fallback.OrderBy(o => o.points).ToList();
            int i = GetRandomIndex(fallback.Count - 1);
            toUse = fallback[i];
        }

        if (string.IsNullOrEmpty(toUse.word))
        {
            callback(new PassMove(player));
        }
        else
        {
            WordRange range = toUse.range;
            string word = toUse.word;

            Dictionary<string, List<int>> lettersToUse = new Dictionary<string, List<int>>();
            // Maps rack letters to slot indexes and uses one slot per newly placed cell. A
            // character equal to its uppercase form draws from slots stored as a space, and a
            // missing letter throws.
            List<string> rackLetters = game.CurrentPlayer.Rack.Letters.ConvertAll(l => l ?? "");
            for (int letter = 0; letter < rackLetters.Count; ++letter)
            {
                string theLetter = rackLetters[letter];
                if (lettersToUse.ContainsKey(theLetter))
                {
                    lettersToUse[theLetter].Add(letter);
                }
                else
                {
                    lettersToUse.Add(theLetter, new List<int>() { letter });
                }
            }

            List<ProposedLetter> verifiedLetters = new List<ProposedLetter>();

            for (int letter = range.min; letter <= range.max; ++letter)
            {
                int row = (range.isRow ? range.rowCol : letter);
                int col = (range.isRow ? letter : range.rowCol);

                if (grid[row, col] == string.Empty)
                {
                    string str_letter = word.Substring(letter - range.min, 1);
                    string isBlank = (str_letter.ToUpper() == str_letter ? " " : str_letter);

                    int letterNumber = lettersToUse[isBlank][0];
                    lettersToUse[isBlank].RemoveAt(0);
                    verifiedLetters.Add(new ProposedLetter(row, col, str_letter, letterNumber));
                }
            }

            NormalMove bestmove = new NormalMove(game.CurrentPlayer, verifiedLetters);
            callback(bestmove);
        }
    }


    /// <summary>
    /// Squaring randOne over 2.25 and halving it gives an offset in 0..0.5 that clusters near 0. A
    /// coin flip picks its sign, so retval clusters around 0.5. For example, maxVal 10 and randOne
    /// 0.75 give eq 0.125, retval 0.625 or 0.375, and index 5 or 3. When maxVal is 0, the clamps
    /// return 0.
    /// </summary>
    private int GetRandomIndex(int maxVal)
    {
        float bounds = 1.5f;
        float randOne = UnityEngine.Random.Range(0f, bounds);
        float randTwo = UnityEngine.Random.Range(0f, 1f);
        bool rand3 = UnityEngine.Random.Range(0, 2) == 0;
        float eq = randOne * randOne / (bounds * bounds) / 2f;
        //recenter our results to be a % (0-1) of our index.
        float retval = 0.5f + eq * (rand3 ? 1 : -1);
        //ensure that none of our retVal's are out of our bounds (0 - maxVal - min 0)
        return Math.Max(Math.Min(maxVal - 1, (int)((maxVal - 1) * (retval))), 0);
    }
    /// <summary>
    /// Defaults to a 10..20 window with both adjustments off; each adjustment turns on only when
    /// its multiplier key is present.
    /// </summary>
    private class RubberbandSettings
    {
        public bool boostToCompete;
        public bool slowToCompete;

        public int minScore = 10, maxScore = 20;
        public float boostMultiplier = 1f;
        public float slowMultiplier = 1f;
        public RubberbandSettings(JSONObject obj)
        {
            if (obj["MinScore"] != null)
            {
                minScore = (int)obj["MinScore"];
            }

            if (obj["MaxScore"] != null)
            {
                maxScore = (int)obj["MaxScore"];
            }

            if (obj["BoostMultiplier"] != null)
            {
                boostToCompete = true;
                boostMultiplier = (float)obj["BoostMultiplier"];
            }

            if (obj["SlowMultiplier"] != null)
            {
                slowToCompete = true;
                slowMultiplier = (float)obj["SlowMultiplier"];
            }
        }
    }
}
