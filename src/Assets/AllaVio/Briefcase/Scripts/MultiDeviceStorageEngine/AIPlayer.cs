/*
 * Represents a computer opponent, set up either from arguments or from a JSON object, and produces
 * its moves as a Unity coroutine. When SetTurnLogic has attached an AITurnLogic, getMove hands the
 * turn to it. Otherwise getMove branches on the player type. The two search-based types gather
 * candidate words through WordFinder, turn the chosen word into ProposedLetter placements tied to
 * rack slots, and report the move through the callback. The JSON constructor and AddNeededAssets
 * share the optional profile icon override, which ProfileIconSprite uses in place of the default
 * skin icon.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class AIPlayer
{
	/// <summary>
	/// Only the JSON constructor sets this, and only when ProfileIconOverride is present; otherwise
	/// ProfileIconSprite uses the DefaultSkin icon.
	/// </summary>
	private DownloadableSprite profileIconOverride;
    private AIPlayerType PlayerType;
    public Sprite ProfileIconSprite => profileIconOverride != null ? profileIconOverride.Sprite : DefaultSkin.SkinProfileIcon;
	public string UserName { get; private set; }
	public string UserId { get; private set; }

	public Skin DefaultSkin { get; private set; }

    /// <summary>
    /// Null until SetTurnLogic is called; while it is set, getMove ignores PlayerType entirely.
    /// </summary>
    private AITurnLogic Logic;

	public float CalculationDelay { get; private set; }

    /// <summary>
    /// Placeholder opponent: BotMove type, no skin, empty names and zero delay.
    /// </summary>
    public AIPlayer()
	{
        UserName = string.Empty;
        UserId = string.Empty;
        DefaultSkin = null;
        PlayerType = AIPlayerType.BotMove;
        CalculationDelay = 0f;
	}

	public AIPlayer(string userId, string userName, AIPlayerType playerType, float calculationDelay)
	{
		UserName = userName;
		UserId = userId;
		DefaultSkin = SkinManager.Instance.AISkin;
        PlayerType = playerType;
        CalculationDelay = calculationDelay;
	}

	/// <summary>
	/// Missing keys fall back to defaults: PlayerType becomes BotMove, CalculationDelay becomes 20
	/// (the parameterless constructor uses 0), and there is no skin or icon override. A PlayerType
	/// that is present goes through ToEnum to become an AIPlayerType.
	/// </summary>
	public AIPlayer(string userId, JSONObject obj)
	{
		UserName = obj["UserName"];
		UserId = userId;
		if (obj["Skin"])
		{
			DefaultSkin = SkinManager.Instance.SkinForId(obj["Skin"]);
		}
		else
		{
			DefaultSkin = null;
		}

		if (obj["PlayerType"] == null)
		{
			PlayerType = AIPlayerType.BotMove;
		}
		else
		{
            PlayerType = ((string)obj["PlayerType"]).ToEnum<AIPlayerType>();
		}

		if (obj["CalculationDelay"] == null)
		{
			CalculationDelay = 20f;
		}
		else
		{
			CalculationDelay = obj["CalculationDelay"];
		}

		if (obj["ProfileIconOverride"] != null)
		{
			profileIconOverride = new DownloadableSprite(obj["ProfileIconOverride"], AssetType.SkinSprite);
		}
	}

    public AITurnLogic GetLogic()
    {
        return Logic;
    }

	public bool IsOnline()
	{
		return false;
	}

	public virtual bool ShouldReject(User user)
	{
		return true;
	}

    public void SetTurnLogic(AITurnLogic logic)
    {
        Logic = logic;
    }

	/// <summary>
	/// Forwards to the override icon's own AddNeededAssets only when an override was configured;
	/// the default skin icon is not touched here.
	/// </summary>
	public void AddNeededAssets()
	{
		if (profileIconOverride != null)
		{
			profileIconOverride.AddNeededAssets();
		}
	}

    /// <summary>
    /// With attached logic, this waits for that logic's GetMove, which receives the callback. The
    /// pass, null, bot and best types each end by handing one Move to callback. Any other type ends
    /// without calling callback.
    /// </summary>
    public IEnumerator getMove(Player player, System.Action<Move> callback)
    {
		if (Logic != null)
		{
			yield return WordFinder.Instance.StartCoroutine(Logic.GetMove(player, callback));
			yield break;
		}
        
        Game game = player.Game;

        switch (PlayerType)
        {
            case AIPlayerType.AlwaysPass:
                {
                    PassMove move = new PassMove(player);
                    callback(move);
                    yield break;
                }
            case AIPlayerType.AlwaysNull:
                {
                    NullMove move = new NullMove(player);
                    callback(move);
                    yield break;
                }
            case AIPlayerType.BotMove:
                {
                    // Stays a PassMove when no candidate qualifies.
                    Move result = new PassMove(player);
                    string[,] grid = game.GetCurrentGrid();
                    Champ champ = player.Champ;

                    MoveOption best = new MoveOption();
                    int numFound = 0;
                    bool bestAssigned = false;

                    // The window's floor is 10 points and its top follows the deficit. With the
                    // opponent on 40 and this player on 10, the top is 40 - 10 + 5 = 35. When
                    // leading by 10, the result is -5, which is raised to the floor of 20.
                    int scoreRangeMin = 10;
                    int scoreRangeMax = player.OtherPlayer.Score - player.Score + 5;
                    if (scoreRangeMax < 20)
                    {
                        scoreRangeMax = 20;
                    }

                    // Rolled once per turn. A design value of 30 means that about three turns in
                    // ten favour options with the most placed tiles.
                    bool preferLongestWord = Random.Range(0f, 100f) < GameManager.Instance.designInformation.PreferLongestPercent;

                    DictionaryWordCheck dwc = DictionaryWordCheck.Instance;

                    yield return WordFinder.Instance.StartCoroutine(WordFinder.IterateAllMoveOptions(
                        champ,
                        grid,
                        game.GetBonusTiles(),
                        game.GetScoreGrid(champ),
                        player.Rack.AvailableLetters,
                        (MoveOption option) =>
                        {
                            // Runs once per candidate. An option counts only if its points lie
                            // inside the window and its word is in the dictionary short list.
                            bool scoreInRange = option.points >= scoreRangeMin && option.points <= scoreRangeMax;
                            scoreInRange = scoreInRange && dwc.IsInShortList(option.word);
                            if (scoreInRange)
                            {
                                // Picks uniformly among qualifying options without storing them:
                                // the k-th counted option replaces best with probability 1/k.
                                // After three counted options, each has a 1/3 chance.
                                if (!bestAssigned)
                                {
                                    numFound = 1;
                                    best = option;
                                    bestAssigned = true;
                                }
                                else if (preferLongestWord)
                                {
                                    // In longest-word mode, shorter placements are ignored. A
                                    // longer one resets the count to 1, so Random.Range(0, 1)
                                    // always selects it. Equal lengths share the 1/k draw. For
                                    // placed counts 2, 3, 3: the second option takes over, then
                                    // the third replaces it with chance 1/2.
                                    if (option.placedIndexes.Count >= best.placedIndexes.Count)
                                    {
                                        if (option.placedIndexes.Count == best.placedIndexes.Count)
                                        {
                                            ++numFound;
                                        }
                                        else
                                        {
                                            numFound = 1;
                                        }

                                        if (Random.Range(0, numFound) == 0)
                                        {
                                            best = option;
                                        }
                                    }
                                }
                                else
                                {
                                    ++numFound;

                                    if (Random.Range(0, numFound) == 0)
                                    {
                                        best = option;
                                    }
                                }
                            }
                        },
                        () =>
                        {
                        }));

                    if (bestAssigned)
                    {
                        Debug.Log("[" + scoreRangeMin + "," + scoreRangeMax + "], " + numFound + " Move found! " + best.points + " " + best.word);

                        WordRange range = best.range;
                        string word = best.word;

                        // Maps each rack letter to the slot indexes holding it, in rack order,
                        // with empty slots stored as an empty string. Each placed tile takes the
                        // first remaining index, so duplicate letters use distinct slots.
                        Dictionary<string, List<int>> lettersToUse = new Dictionary<string, List<int>>();
                        List<string> rackLetters = player.Rack.Letters.ConvertAll(l => l ?? "");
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

                        // Walks every cell of the word's range. For a row range the row is fixed
                        // at rowCol and the column advances; for a column range it is the reverse.
                        // Cells that already hold a tile are skipped, so only newly placed tiles
                        // become ProposedLetters.
                        for (int letter = range.min; letter <= range.max; ++letter)
                        {
                            int row = (range.isRow ? range.rowCol : letter);
                            int col = (range.isRow ? letter : range.rowCol);

                            if (grid[row, col] == string.Empty)
                            {
                                string str_letter = word.Substring(letter - range.min, 1);
                                // A character equal to its uppercase form is drawn from slots
                                // holding a single space; any other character is drawn from slots
                                // holding that same character. The option must be buildable from
                                // the rack, because a missing key or an emptied list throws here.
                                string isBlank = (str_letter.ToUpper() == str_letter ? " " : str_letter);

                                int letterNumber = lettersToUse[isBlank][0];
                                lettersToUse[isBlank].RemoveAt(0);
                                verifiedLetters.Add(new ProposedLetter(row, col, str_letter, letterNumber));
                            }
                        }

                        result = new NormalMove(player, verifiedLetters);
                    }

                    callback(result);
                    yield break;
                }
            case AIPlayerType.BestMove:
                {
                    string[,] grid = game.GetCurrentGrid();
                    // An unknown champ is passed to the search as null. The grid, rack and champ
                    // all come from game.CurrentPlayer.
                    Champ champ = (game.CurrentPlayer.Champ == ChampManager.Instance.UnknownChamp) ? null : game.CurrentPlayer.Champ;

                    System.Tuple<System.Tuple<WordRange, string>, int> bestOption = null;

                    yield return WordFinder.Instance.StartCoroutine(WordFinder.findBestWordOption(
                        game.GetCurrentGrid(),
                        game.GetBonusTiles(),
                        game.GetScoreGrid(champ),
                        game.CurrentPlayer.Rack.AvailableLetters,
                        champ,
                        (System.Tuple<System.Tuple<WordRange, string>, int> res) => {
                            bestOption = res;
                        }));


                    // A null result or a negative score means no word was found, so the bot
                    // passes.
                    if (bestOption == null || bestOption.Item2 < 0)
                    {
                        callback(new PassMove(player));
                    }
                    else
                    {
                        WordRange range = bestOption.Item1.Item1;
                        string word = bestOption.Item1.Item2;

                        // Same slot mapping and cell walk as the BotMove branch, with the move
                        // credited to the current player.
                        Dictionary<string, List<int>> lettersToUse = new Dictionary<string, List<int>>();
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
                break;

            default:
                yield break;
        }
    }
}
