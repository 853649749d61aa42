using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Wraps a user, along with game state information
/// </summary>
public class Player
{
    // enough to identify this player
    private string userId; // fb_xxxxx/guest_xxxxx format
    private int score; // current score

    // enough to compile a movelist while scanning through the history of the game
    private Rack rack;
    private bool isRackReady;
    private int playerNumber; // 0 or 1, for the homePlayer, to determine the direction this game is going in
    
    // enough to display the player visually throughout the parts of the GameScreen
    private bool isLocalPlayer;
    private string name;
    private Champ champ; // current champ
    private Skin skin; // current skin
    // also uses PhotoURL getter to load from the web

    // enough to build the EOG score summary, and EOG visuals
    private string bestWord; // best scoring word played, for EOG
    private int bestWordScore; // score of that word, for EOG

    // to display in EOG
    private bool isEOGSeen;                                 // EOG has been seen

    // enough to display the currently active powers and their animations
    private List<Effect> activeEffects;                     // don't display these, but use them to compute what to display

    // enough to display the powers the player has access to
    private BoardWord previousTurnsBestWord;                // last turn, so we can refresh after my last best word is played
    private List<ActionTaken> unseenActions;                // power animations that haven't been seen yet - populated on your turn after you made a play, and then get removed as the player scrolls through it at a time (you can have up to three versions of the same ability pending).
    private List<int> chargesRemaining;                     // recorded charges left, used when board word state changes
    private List<int> lastTurnsPlayed;                      // recorded turns last played, used when board word state changes
    private int emotesSentThisTurn;                         // number of emotes sent the player has considered to be seen THIS TURN. Used to determine when the emote UI has been closed and we can show another emote.

    private bool didResign;                                 // have the player recorded that they resigned in this game

    // track this for the PlayerSummary - it can't get this from the serialized player object because the user data might be updated in the meantime, but the local copy of the data will be stale
    private float recordedLevelProgress;                    // as of the last turn, used so the correct xp bar progress is displayed

    // track the animations and choreography that need to happen
    private AnimQueue animQueue;

    // pointer to the game, so we don't have to keep passing it around in
    // directions where we wouldn't want the player to mutate the game state from
    // (for example, when working with the user)
    private Game game;

    // modifier from things like Ice which temporarily provide a bonus on the next word you play
    private double nextTurnBonusMultiplier;

    // NormalMove the player is currently proposing (used to recompute scores changed by the player for the current proposal)
    private NormalMove proposedMove;

    #region Serialization
    public Player(int player_number_in, WordsUser user, string serverUserId, Game _game)
    {
        game = _game;

        score = 0;
        rack = new Rack(this);

        isEOGSeen = false;

        // It could be null if the player has
        // just been created (i.e. before they press "Play")
        if (user == null)
        {
            userId = GameManager.Instance.userData.serverUser.UserId;
            name = GameManager.Instance.userData.serverUser.DisplayName;
        }
        else
        {
            userId = user.userId;
            name = user.displayName;
        }

        isLocalPlayer = (userId == serverUserId);
        playerNumber = player_number_in;

        champ = ChampManager.Instance.UnknownChamp;
        skin = champ.DefaultSkin;

        activeEffects = new List<Effect>();

        unseenActions = new List<ActionTaken>();

        nextTurnBonusMultiplier = 1;

        chargesRemaining = new List<int>();
        lastTurnsPlayed = new List<int>();
        foreach (ChampPower cp in champ.powers)
        {
            lastTurnsPlayed.Add(int.MinValue);
        }

        animQueue = new AnimQueue();

        UpdateUsername();

        this.campaignAiId = null;
    }

    public Player(JSONObject obj, int player_number_in, string serverUserId, Game _game)
    {
        game = _game;

        userId = obj["UserId"];

        score = obj["Score"];

        name = obj["Name"];

        // try get skin
        if (obj["Skin"])
        {
            skin = SkinManager.Instance.SkinForId(obj["Skin"]);
            champ = skin.Champ;
        }
        else
        {
            champ = ChampManager.Instance.UnknownChamp;
            skin = champ.DefaultSkin;
        }

        rack = new Rack(obj["Rack"].AsObject, this);
        isRackReady = true;

        bestWord = obj["BestWord"];

        bestWordScore = obj["BestWordScore"];

        playerNumber = player_number_in;

        isLocalPlayer = (userId == serverUserId);
        
        activeEffects = Serialization.ConvertFromJsonArray(obj["Effects"].AsArray, (JSONNode n) => EffectsManager.GetEffect(n.AsObject));

        // load in the best word we know about as of this turn, to make sure we correctly update the UI 
        if (obj["LastTurnBestWord"] != null)
        {
            previousTurnsBestWord = new BoardWord(obj["LastTurnBestWord"].AsObject);
        }

        isEOGSeen = obj["IsEOGSeen"];

        unseenActions = Serialization.ConvertFromJsonArray(obj["UnseenActions"].AsArray, (JSONNode action) => new ActionTaken(action.AsObject, this.Champ));

        if (obj["NextTurnBonusMultiplier"])
        {
            nextTurnBonusMultiplier = obj["NextTurnBonusMultiplier"].AsFloat;
        }
        else
        {
            nextTurnBonusMultiplier = 1;
        }

        chargesRemaining = Serialization.ConvertFromJsonArray(obj["Charges"].AsArray, (JSONNode chg) => chg.AsInt);

        lastTurnsPlayed = Serialization.ConvertFromJsonArray(obj["LastTurns"].AsArray, (JSONNode chg) => chg.AsInt);
        // account for any new powers by buffering it out with minimum values for the eligibility threshold
        while (lastTurnsPlayed.Count < skin.Champ.powers.Count)
        {
            lastTurnsPlayed.Add(int.MinValue);
        }

        didResign = obj["DidResign"];

        recordedLevelProgress = obj["RecordedLevelProgress"].AsFloat;

        if (obj["AnimQueue"] != null)
        {
            animQueue = new AnimQueue(obj["AnimQueue"].AsObject, game, this);
        }
        else
        {
            animQueue = new AnimQueue();
        }

        emotesSentThisTurn = obj["EmotesSent"];

        campaignAiId = obj["CampaignAiId"];

        UpdateUsername();
    }
    #endregion

    // when in a campaign level, store the ai id here instead of matching by user id
    public string campaignAiId { get; private set; }

    // compute whether this player is an AI by looking at whether we can retrieve an AIPlayer of this userId from the database
    public bool IsAI {  get { return AIPlayer != null;  } }

    public AIPlayer AIPlayer
    {
        get
        {
            return campaignAiId == null ? AIPlayerManager.Instance.GetAIPlayerForUserId(userId) : AIPlayerManager.Instance.GetCampaignAiForId(campaignAiId);
        }
    }

    public int Score { get { return score; } }

    public string Name { get { return name; } set { name = value; } }

    public string Initial { get { return UIUtils.GetInitialLetter(name); } }

    public string UserId { get { return userId; } }

    public bool IsLocalPlayer { get { return isLocalPlayer; } }

    public Rack Rack
    {
        get
        {
            if (!IsRackReady)
                BLLogger.LogWarning("Rack should be ready before it's fetched. YO!");
            return rack;
        }
    }

    public bool IsRackReady { get { return isRackReady; } }

    public String PhotoURL { get { return null; } }

    public String BestWord { get { return bestWord; } }

    public int BestWordScore { get { return bestWordScore; } }

    public bool IsEOGSeen { get { return isEOGSeen; } set { isEOGSeen = value; } }

    public List<Effect> ActiveEffects { get { return activeEffects; } }

    public Champ Champ { get { return champ; } }

    public Skin Skin { get { return skin; } }

    public bool HasUser { get { return !game.IsPassAndPlay && IsLocalPlayer; } }

    public User User
    {
        get
        {
            return HasUser ? GameManager.Instance.userData.User : null;
        }
    }

    public BoardWord PreviousTurnsBestWord { get { return previousTurnsBestWord; } set { previousTurnsBestWord = value; } }

    public Game Game { get { return game; } }

    public int PlayerNumber { get { return playerNumber; } }

    public List<ActionTaken> UnseenActions { get { return unseenActions; } }

    public double NextTurnBonusMultiplier { get { return nextTurnBonusMultiplier; } set { nextTurnBonusMultiplier = value; } }

    public bool DidResign { get { return didResign; } set { didResign = value; } }

    public float RecordedLevelProgress { get { return recordedLevelProgress; } }

    public AnimQueue AnimQueue { get { return animQueue; } }
    
    public int EmotesSentThisTurn { get { return emotesSentThisTurn; } set { emotesSentThisTurn = value; } }

    /// <summary>
    /// The player that's not this one, convenience getter
    /// </summary>
    public Player OtherPlayer { get { return game.getPlayerNumber(3 - playerNumber); } }

    /// <summary>
    /// Generate visuals appropriate for this player (will depend on which home/away skins the players are using).
    /// </summary>
    public TileVisuals TileVisuals
    {
        get
        {
            // short circuit for why
            if (IsLocalPlayer)
            {
                return skin.TileSet.HomeVisuals;
            }
            else
            {
                if (TileVisualsManager.RequiresFallbackVisuals(game.LocalPlayer.skin.TileSet, game.RemotePlayer.skin.TileSet))
                {
                    return skin.TileSet.AwayVisuals;
                }
                else
                {
                    return skin.TileSet.HomeVisuals;
                }
            }
        }
    }

    /*  MUTATORS  */

    /// <summary>
    /// Fills the given rack (along with the player's state)
    /// with the next available tiles from the letter bag.
    /// </summary>
    /// <param name="letterBag">The LetterBag to pull tiles from</param>
    /// <param name="rack">The rack to fill</param>
    public static void FillRack(LetterBag letterBag, Rack rack)
    {
        for (int i = 0; i < rack.Letters.Count; i++)
        {
            if (rack.Letters[i] != null)
                continue;
            rack.Letters[i] = letterBag.removeTile();
        }
    }

    public static IEnumerator FillRackBetter(Player player, Player opponent, LetterBag bag, Rack rack, string[,] grid, SpecialBoardTileType[,] bonus, int[,] scores, System.Action<Rack, LetterBag> callback)
    {
        Rack newRack = new Rack(rack);
        LetterBag newBag = new LetterBag(bag.AsJSONObject);

        newRack.RemoveProposedLetters();
        if (!player.IsAI && UIManager.Instance.IsPageActive(MenuPages.InGamePage))
        {
            newRack.ForceSyncAndCompressRack(BoardMechanic.Instance.boardVisualCreation.BoardRack);
        }

        if (newBag.RemainingCount < 7)
        {
            FillRack(newBag, newRack);
        }
        else
        {
            List<string> letters = newRack.AvailableLetters;
            int numberToFill = 7 - letters.Count;

            LetterBag letterBagProposed = new LetterBag(newBag.AsJSONObject);
            List<string> potential = new List<string>();
            for (int i = 0; i < numberToFill; i++)
            {
                potential.Add(letterBagProposed.removeTile());
            }

            if (letters.Contains(" ") || potential.Contains(" "))
            {
                newRack.ApplyProposal(potential);
                newBag = letterBagProposed;
            }
            else
            {
                int differential = player.Score - opponent.Score;
                List<string> lockedLetters = new List<string> { "j", "q", "x", "z", " " };
                int numTrials = RubberbandManager.Instance.GetNumberOfRacks(differential);
                if (numTrials <= 1)
                {
                    newRack.ApplyProposal(potential);
                    newBag = letterBagProposed;
                }
                else
                {
                    int rackIndex = RubberbandManager.Instance.GetRackIndex(differential);
                    List<Tuple<List<string>, LetterBag>> candidates = new List<Tuple<List<string>, LetterBag>>();
                    candidates.Add(new Tuple<List<string>, LetterBag>(potential, letterBagProposed));

                    while (candidates.Count < numTrials)
                    {
                        LetterBag tempBag = new LetterBag(newBag.AsJSONObject);
                        tempBag.ShuffleBag();

                        List<string> candidateTileSwap = new List<string>();
                        for (int i = 0; i < potential.Count; i++)
                        {
                            if (lockedLetters.Contains(potential[i]))
                            {
                                candidateTileSwap.Add(tempBag.removeTileInclude(potential[i]));
                            }
                            else
                            {
                                candidateTileSwap.Add(tempBag.removeTileExclude(lockedLetters));
                            }
                        }

                        candidates.Add(new Tuple<List<string>, LetterBag>(candidateTileSwap, tempBag));
                    }

                    List<Tuple<Tuple<List<string>, LetterBag>, float>> scoredCandidates = new List<Tuple<Tuple<List<string>, LetterBag>, float>>();
                    for (int i = 0; i < candidates.Count; i++)
                    {
                        float thisScore = 0;
                        yield return BoardMechanic.Instance.StartCoroutine(RankCandidateNumberOfMovesExp(candidates[i], player.champ, newRack, grid, bonus, scores, (float ret) => { thisScore = ret; }));
                        scoredCandidates.Add(new Tuple<Tuple<List<string>, LetterBag>, float>(candidates[i], thisScore));
                    }

                    scoredCandidates.Sort( (Tuple<Tuple<List<string>, LetterBag>, float> a, Tuple<Tuple<List<string>, LetterBag>, float> b) => (-1 * a.Item2.CompareTo(b.Item2)));

                    newRack.ApplyProposal(scoredCandidates[rackIndex - 1].Item1.Item1);
                    newBag = scoredCandidates[rackIndex - 1].Item1.Item2;
                }
            }
        }

        callback(newRack, newBag);
    }

    private string concat(List<string> strs)
    {
        string ret = string.Empty;
        foreach (string str in strs)
        {
            ret += "\"" + str + "\", ";
        }
        return "[" + ret + "]";
    }

    // Finds the best scoring word from the candidate
    static IEnumerator RankCandidate(Tuple<List<string>, LetterBag> candidate, Rack rack, Action<float> callback)
    {
        List<string> thisLetters = new List<string>(rack.AvailableLetters);
        foreach (string str in candidate.Item1)
        {
            thisLetters.Add(str);
        }

        List<MoveOption> options = null;
        yield return BoardMechanic.Instance.StartCoroutine(WordFinder.FindAnagrams(thisLetters, (List<MoveOption> ret) => { options = ret; } ));

        List<MoveOption> bestOptions = Shuffler.bestNOptions(options, 5, 0);
        int score = 0;
        for (int i = 0; i < bestOptions.Count; i++)
        {
            score += bestOptions[i].points;
        }

        callback(score);
    }

    // Finds the number of moves you could potentially make with a set of letters
    static IEnumerator RankCandidateNumberOfMoves(Tuple<List<string>, LetterBag> candidate, Champ champ, Rack rack, string[,] grid, SpecialBoardTileType[,] bonus, int[,] scores, Action<float> callback)
    {
        List<string> thisLetters = new List<string>(rack.AvailableLetters);
        foreach (string str in candidate.Item1)
        {
            thisLetters.Add(str);
        }

        List<MoveOption> options = null;
        yield return BoardMechanic.Instance.StartCoroutine(WordFinder.FindAllMoveOptions(champ, grid, bonus, scores, thisLetters, (List<MoveOption> ret) => { options = ret; }));
        callback(options.Count);
    }

    // Finds the number of moves you could potentially make with a set of letters
    static IEnumerator RankCandidateNumberOfMovesExp(Tuple<List<string>, LetterBag> candidate, Champ champ, Rack rack, string[,] grid, SpecialBoardTileType[,] bonus, int[,] scores, Action<float> callback)
    {
        List<string> thisLetters = new List<string>(rack.AvailableLetters);
        foreach (string str in candidate.Item1)
        {
            thisLetters.Add(str);
        }

        float result = 0;
        Action<MoveOption> scoreOption = delegate(MoveOption option)
        {
            result += Mathf.Pow(1.5f, option.placedIndexes.Count);
        };
        yield return BoardMechanic.Instance.StartCoroutine(WordFinder.IterateAllMoveOptions(champ, grid, bonus, scores, thisLetters, scoreOption, delegate() { return; }));
        callback(result);
    }

    /// <summary>
    /// Applies a refilled rack and the letter bag it was drawn from to this player.
    /// </summary>
    /// <param name="newRack">The refilled rack</param>
    /// <param name="newBag">The letter bag after refilling</param>
    public void ApplyRackRefill(Rack newRack, LetterBag newBag)
    {
        isRackReady = true;
        game.LetterBag = newBag;

        rack.ClearProposal();

        for (int i = 0; i < newRack.Letters.Count; i++)
        {
            rack.Letters[i] = newRack.Letters[i];
            rack.DisplayRackPosition[i] = newRack.DisplayRackPosition[i];
        }
    }

    /// <summary>
    /// Get the players name from the server
    /// </summary>
    public void UpdateUsername()
    {
        if (isLocalPlayer)
        {
            name = GameManager.Instance.userData.serverUser.DisplayName;
        }
    }

    #region Serialization
    /// <summary>
    /// Gets a JSON object for the player that will show up in the player summary object
    /// </summary>
    /// <returns>JSON object representation of this player</returns>
    public JSONObject SummaryJSONObject
    {
        get
        {
            // Fetch the display name of our user (from the user object for local and serverSummary for remote)
            JSONObject result = new JSONObject();
            result["UserId"] = userId;
            result["Score"] = score;
            result["Name"] = name;
            if (game.AreFBFriends)
            {
                if (HasUser)
                {
                    string displayName = FBManager.Instance.FbName;
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        result["DisplayName"] = displayName.ToUpper();
                    }
                }
                else
                {
                    // Find the remote FB name if we can
                    UserSummary opponentFbData = GameManager.Instance.userData.GetUserSummary(UserId);
                    if (opponentFbData != null)
                    {
                        result["DisplayName"] = opponentFbData.GetNameForDisplay();
                    }
                }
            }
            result["Champ"] = champ.ChampId;
            result["Skin"] = skin.SkinId;
            if (isEOGSeen)
            {
                result["IsEOGSeen"] = isEOGSeen;
            }
            result["DidResign"] = didResign;

            // Update our recordedLevelProgress before we serialize so that we will always have the most up-to-date.
            // This is a hugely annoying HACK because we don't have access to a user object for players in the game
            if (HasUser)
            {
                recordedLevelProgress = (User.GetCurrentLevel + ((float)User.XpEarnedSinceLastLevelUp / (float)User.XpRequirementForNextLevel));
            }
            result["RecordedLevelProgress"] = (int) (recordedLevelProgress * 10000) / 10000.0;

            long lastEndTurnMoveTime = game.GetLastEndTurnMoveTime(this);
            if (lastEndTurnMoveTime == Move.CurrentTimePlaceholder)
            {
                result["TS"] = "ServerValue.Timestamp";
            }
            else
            {
                if (lastEndTurnMoveTime > 0)
                {
                    result["TS"] = lastEndTurnMoveTime.ToString();
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Gets a JSON object representation of the player
    /// </summary>
    /// <returns>JSON object representation of this player</returns>
    public JSONObject DetailJSONObject
    {
        get
        {
            JSONObject result = new JSONObject();
            result["UserId"] = userId;
            result["Score"] = score;
            result["Rack"] = rack.AsJSONObject;
            result["Name"] = name;
            result["Champ"] = champ.ChampId;
            result["Skin"] = skin.SkinId;
            if (isEOGSeen)
            {
                result["IsEOGSeen"] = isEOGSeen;
            }

            if (bestWord != null)
            {
                result["BestWord"] = bestWord;
                result["BestWordScore"] = bestWordScore;
            }

            result["Effects"] = Serialization.ConvertToJsonArray(activeEffects, e => e.AsJSONObject);
            if (previousTurnsBestWord != null)
            {
                result["LastTurnBestWord"] = previousTurnsBestWord.AsJSONObject;
            }

            result["UnseenActions"] = Serialization.ConvertToJsonArray(unseenActions, action => action.AsJSONObject);

            if (0.99 < nextTurnBonusMultiplier || nextTurnBonusMultiplier > 1.01)
            {
                result["NextTurnBonusMultiplier"] = nextTurnBonusMultiplier;
            }
            result["Charges"] = Serialization.ConvertToJsonArray(chargesRemaining);
            result["LastTurns"] = Serialization.ConvertToJsonArray(lastTurnsPlayed);

            result["DidResign"] = didResign;

            // Update our recordedLevelProgress before we serialize so that we will always have the most up-to-date.
            // This is a hugely annoying HACK because we don't have access to a user object for players in the game
            if (HasUser)
            {
                recordedLevelProgress = (User.GetCurrentLevel + ((float)User.XpEarnedSinceLastLevelUp / (float)User.XpRequirementForNextLevel));
            }
            result["RecordedLevelProgress"] = recordedLevelProgress;

            result["AnimQueue"] = animQueue.AsJSONObject;

            result["EmotesSent"] = emotesSentThisTurn;

            result["CampaignAiId"] = campaignAiId;

            return result;
        }
    }
    #endregion

    /// <summary>
    /// Set the skin - also sets charges and updates champ
    /// </summary>
    /// <param name="skin"></param>
    public void SetSkin(Skin _skin)
    {
        this.skin = _skin;
        if (this.champ != this.skin.Champ)
        {
            this.champ = this.skin.Champ;

            this.chargesRemaining = new List<int>();
            foreach (ChampPower power in this.champ.powers)
            {
                if (game.CampaignId == null)
                {
                    chargesRemaining.Add(power.Charges);
                }
                else
                {
                    chargesRemaining.Add(power.CampaignCharges);
                }
            }

            // by default, we let power users play their powers whenever - this will prevent that from happening until they've taken their turn at least once - we don't know if the last turn string was actually properly charged - uh oh
            // don't just set the value to 0 - if we switch back to the previous skin, we still need to know the actual number
            // just buffer out the length of the array it's referencing:
            while (lastTurnsPlayed.Count < this.skin.Champ.powers.Count)
            {
                lastTurnsPlayed.Add(int.MinValue);
            }
        }
    }

    /// <summary>
    /// Sets the campaign AI id, to be used for display only.
    /// </summary>
    /// <param name="aiId"></param>
    public void SetCampaignAiId(string aiId)
    {
        this.campaignAiId = aiId;
    }

    public void MarkActionSeen(ActionTaken action)
    {
        unseenActions.Remove(action);
    }

    public void AddPoints(int _score)
    {
        score += _score;
    }

    public int GetChargesRemaining(int powerNumber)
    {
        if (powerNumber >= chargesRemaining.Count)
        {
            return 0;
        }

        return chargesRemaining[powerNumber];
    }

    public int GetLastTurnPlayedOn(int powerNumber)
    {
        if (powerNumber >= lastTurnsPlayed.Count)
        {
            return 0;
        }

        return lastTurnsPlayed[powerNumber];
    }

    public void SpendCharge(int powerNumber)
    {
        chargesRemaining[powerNumber]--;

        if (chargesRemaining[powerNumber] < 0)
        {
            chargesRemaining[powerNumber] = -1;
        }

        lastTurnsPlayed[powerNumber] = game.TurnNumber;
    }

    public NormalMove GetProposedMove()
    {
        if (proposedMove == null)
        {
            UpdateProposedMove();
        }

        return proposedMove;
    }

    public void UpdateProposedMove()
    {
        int numLetters = rack.Letters.Count;
        List<ProposedLetter> pLetters = new List<ProposedLetter>();

        for (int i = 0; i < numLetters; i++)
        {
            Tuple<int, int> thisLocation = rack.ProposedMove[i];

            if (thisLocation != null)
            {
                ProposedLetter pl = new ProposedLetter(thisLocation.Item1, thisLocation.Item2, rack.Letters[i], i);
                pl.rackIndex = i;

                pLetters.Add(pl);
            }
        }

        proposedMove = new NormalMove(this, pLetters);
    }

    public void RegisterWordAndScore(string word, int score)
    {
        if (score > bestWordScore)
        {
            bestWord = word;
            bestWordScore = score;
        }
    }

    public void TryRefreshWordVision()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        HighlightPlayableTilesEffect highlight = null;
        foreach (Effect effect in activeEffects)
        {
            highlight = effect as HighlightPlayableTilesEffect;
            if (highlight != null)
            {
                break;
            }
        }

        if (highlight != null)
        {
            highlight.Recompute(delegate () {
                BoardMechanic.Instance.boardVisualCreation.ClearHighlight();
                BoardMechanic.Instance.boardVisualCreation.StartCoroutine(highlight.Apply());
            });
        }
    }

    public void AddEffect(Effect effect)
    {
        activeEffects.Add(effect);
        effect.Compute(null);
    }

    public void ClearEffects()
    {
        activeEffects.Clear();
    }

    public IEnumerator ApplyTriggeredPowers(TriggerTime time)
    {
        yield return BoardMechanic.Instance.StartCoroutine(Champ.ApplyTriggeredPowers(
            time,
            game,
            delegate(List<ActionTaken> ret) { unseenActions = ret; }
        ));
    }

    public bool IsMatchmakingPlaceholderUser()
    {
        return UserId == WordsUser.MatchMakingPlaceholderUserId;
    }

    public void AddFriend(string _friendId)
    {
        User.AddFriend(_friendId);
    }
}
