/*
 * Holds the whole state of one two-player word game and applies moves to it: bonus squares, placed
 * tiles, the letter bag, the turn log, both players, boosts and the moves-log messages. Four
 * constructors build a game from a campaign level, from settings plus an opponent, from a tutorial
 * champ, or from a saved JSON object. DetailJSONObject writes the same keys the JSON constructor
 * reads back; SummaryJSONObject is a smaller listing. Each move type has its own ApplyMove
 * coroutine, which changes state and calls PreAddMove and then AddMove; AddMove records the move,
 * checks for game over and, on end-turn moves, ages boosts and hands the turn to the other slot.
 * TryStartTurn runs turn-start powers or lets an AI player choose a move, which may be held in
 * QueuedMove until a delay passes.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Game 
{
    /// <summary>
    /// Set only by the tutorial constructor, so IsTutorialGame is true exactly when this is
    /// non-null; the JSON constructor leaves it null.
    /// </summary>
    private ChampTutorial tutorialSettings;

    private string gameId;
    private GameStartMode gameStartMode;
    /// <summary>
    /// These defaults only survive when a saved game lacks RackSize or TurnLimit; every constructor
    /// sets the board size itself.
    /// </summary>
    private int boardWidth = 15;
    private int boardHeight = 15;
    private int rackSize = 7; 
    /// <summary>
    /// CheckIfGameOver applies a turn limit only when this is above zero, so -1 means the game has
    /// no turn limit.
    /// </summary>
    private int turnLimit = -1;
    /// <summary>
    /// Written into every detailed save; the JSON constructor compares it with the saved value
    /// through System.Version and refuses saves that are newer.
    /// </summary>
    public static string saveVersion = "0.0.2";
    /// <summary>
    /// Indexed [row, column] and sized [boardHeight, boardWidth]; holds the bonus type of each
    /// square, with SpecialBoardTileType.None for a plain square.
    /// </summary>
    private SpecialBoardTileType[,] boardSquares;
    /// <summary>
    /// Same shape as boardSquares; a null cell means no tile has been placed there.
    /// </summary>
    private PlayedTile[,] playedTiles;
    private string campaignId;
    private string levelId;
    private LetterBag letterBag;
    private TurnLog turnLog;
    private Player player1;
    private Player player2;
    /// <summary>
    /// Always 1 or 2 and names the slot whose turn it is; AddMove flips it when an end-turn move is
    /// recorded and the game is not over.
    /// </summary>
    private int currentTurn;
    /// <summary>
    /// Empty while the game runs. Once it ends it holds the winner's user id, "draw", or
    /// "Rejected", and IsGameOver tests only for non-empty.
    /// </summary>
    private string winLossStatus;
    /// <summary>
    /// Set by CheckIfGameOver when a campaign game reaches its turn limit with the local player
    /// behind; cleared by OnBuyExtension or OnDeclineExtension.
    /// </summary>
    private bool pendingExtension;
    /// <summary>
    /// Set by ApplyMove(NormalMove) and cleared by PreAddMove on any end-turn move.
    /// lastPlayedIndexes holds the positions within that word that were placed from the rack.
    /// </summary>
    private BoardWord lastPlayedWord;
    private List<int> lastPlayedIndexes;
    private long timestamp;
    private long creationTimestamp;
    private List<Boost> boosts;
    /// <summary>
    /// Stops TryStartTurn from running turn-start powers twice in one turn; AddMove sets it back to
    /// false when the turn passes.
    /// </summary>
    private bool turnStarted;
    private List<MovesLogMessage> moveslogMessages;
    private bool isUniqueOpponent;
    private bool wasTimeout;
    private bool areFBFriends;
    private string gameGuid;
    /// <summary>
    /// Taken from the static SerialNumberCounter by every constructor, so each Game built in this
    /// process gets a different number.
    /// </summary>
    public int serialNumber = 0;

    /// <summary>
    /// True when both slots carry the same user id, meaning one device plays both sides;
    /// LocalPlayer and RemotePlayer then follow the turn.
    /// </summary>
    private bool isPassAndPlay;

    private DictionaryWordCheck dictionaryWordCheck;

    public bool hasSeenGame = true;

    /// <summary>
    /// Campaign game: the opponent takes slot 1 with its campaign AI id, and because currentTurn
    /// starts at 1 it moves first; slot 2 is built with no WordsUser.
    /// </summary>
    public Game(WordsUser opponent, CampaignConfig campaign, CampaignLevelNode level)
    {
        this.campaignId = campaign.campaignId;
        this.levelId = level.nodeId;
        // InitBoard must come before InitCommon, because InitCommon sizes the board arrays from
        // boardWidth and boardHeight. Both players must exist before InitCommon too, since it
        // compares their user ids and starts the rack fill.
        this.InitBoard(level.settings);
        
        this.player1 = new Player(1, opponent, GameManager.Instance.userData.serverUser.UserId, this);
        this.player1.SetCampaignAiId(level.campaignAiId);
        
        this.player2 = new Player(2, null, GameManager.Instance.userData.serverUser.UserId, this);
        
        this.InitCommon(opponent, level.settings, GameStartMode.Campaign);
    }
    
    /// <summary>
    /// Regular game: the opponent takes slot 2 and slot 1 moves first.
    /// </summary>
    public Game(WordsUser opponent, GameSettingsConfig settings, GameStartMode _gameStartMode)
    {
        this.InitBoard(settings);
        
        this.player1 = new Player(1, null, GameManager.Instance.userData.serverUser.UserId, this);
        this.player2 = new Player(2, opponent, GameManager.Instance.userData.serverUser.UserId, this);
        
        this.InitCommon(opponent, settings, _gameStartMode);
    }

    /// <summary>
    /// Builds a tutorial game by doing the same steps as InitCommon inline. It differs in two ways:
    /// no rack-filling coroutine is started, because InitStateForTutorial sets both racks from the
    /// tutorial script, and the opponent is a tutorial bot named after the opponent champ.
    /// </summary>
    public Game(GameSettingsConfig settings, Champ tutorialChamp) {
        boardWidth = settings.BoardConfig.Width;
        boardHeight = settings.BoardConfig.Height;
        rackSize = settings.RackSize;
        turnLimit = settings.TurnLimit;
        serialNumber = SerialNumberCounter++;

        dictionaryWordCheck = DictionaryWordCheck.Instance;

        winLossStatus = string.Empty;
        pendingExtension = false;

        // The prefab path is built from the champ's TutorialPrefabString; the instantiated object
        // must carry a ChampTutorial component, which is initialised with the champ before its
        // settings are read below.
        GameObject tutorialPrefab = Resources.Load<GameObject>("Prefabs/Tutorials/" + tutorialChamp.TutorialPrefabString);
        tutorialSettings = UnityEngine.Object.Instantiate(tutorialPrefab).GetComponent<ChampTutorial>();
        tutorialSettings.Init(tutorialChamp);

        player1 = new Player(1, null, GameManager.Instance.userData.serverUser.UserId, this);
        player1.SetSkin(tutorialChamp.DefaultSkin);

        player2 = new Player(2, WordsUser.MakeWordsUser(AIPlayerManager.TutorialBotUserId, tutorialSettings.opponentChamp.champName, tutorialSettings.opponentChamp.champName), GameManager.Instance.userData.serverUser.UserId, this);
        player2.SetSkin(tutorialSettings.opponentChamp.DefaultSkin);

        isPassAndPlay = false;
        isUniqueOpponent = false;

        boardSquares = new SpecialBoardTileType[boardHeight, boardWidth];
        playedTiles = new PlayedTile[boardHeight, boardWidth];

        List<SpecialBoardTile> bonusTileCoordinates = settings.BoardConfig.specialTiles;
        for(int i = 0; i < bonusTileCoordinates.Count; i++)
        {
            SpecialBoardTileType type = bonusTileCoordinates[i].tileType;
            // Board config rows and columns count from 1, so each is shifted to a 0-based index.
            // Only the upper bound is checked: a tile at row 16 on a 15-high board gives x = 15
            // and is skipped.
            int x = bonusTileCoordinates[i].row - 1;
            int y = bonusTileCoordinates[i].column - 1;
            if(x < boardHeight && y < boardWidth)
            {
                boardSquares[x,y] = type;
            }
        }

        letterBag = new LetterBag();
        turnLog = new TurnLog(this);
        currentTurn = 1;

        boosts = new List<Boost>();
        moveslogMessages = new List<MovesLogMessage>();
        gameStartMode = GameStartMode.Tutorial;
        areFBFriends = false;

        // Writes a pair of NullMoves, one per player, for every scripted turn before
        // SecondPlayTurnStart, so the turn log's numbering matches the tutorial script. For
        // example, a value of 3 writes four moves. They go straight into turnLog and bypass
        // AddMove, so currentTurn stays 1 and no game-over check runs.
        for(int i = 1; i < tutorialSettings.SecondPlayTurnStart; ++i) {
            Move nullMove = new NullMove(player1);
            turnLog.addMove(nullMove);
            nullMove = new NullMove(player2);
            turnLog.addMove(nullMove);
        }

        wasTimeout = false;
        // Must run after the null moves above, because it picks the scripted board and racks by
        // LocalPlayerTurnNumber from the turn log.
        InitStateForTutorial();

        QueuedMove = null;
    }

    /// <summary>
    /// Restores a game from the object DetailJSONObject writes. Missing optional keys fall back to
    /// the field defaults, and older key layouts are still accepted.
    /// </summary>
    public Game(JSONObject obj)
    {
        serialNumber = SerialNumberCounter++;
        // This local variable hides the static saveVersion. A bare "0" is widened to "0.0.0"
        // because System.Version needs at least two components.
        string saveVersion = obj["SaveVersion"];
        if (saveVersion == "0")
        {
            saveVersion = "0.0.0";
        }
        Version version = new Version(saveVersion);
        // A save stamped "0.1.0" would compare greater than "0.0.2" and stop loading here with
        // UnknownSaveFormatException.
        if(version > new Version(Game.saveVersion))
        {
            throw new UnknownSaveFormatException("This game was saved with a more recent version of the app!\n(" + saveVersion + " > " + Game.saveVersion + ")");
        }

        gameId = obj["GameId"];

        // Saves without separate width and height keys store one BoardSize, used for both sides of
        // a square board.
        if(obj["BoardWidth"] != null)
        {
            boardWidth = obj["BoardWidth"];
            boardHeight = obj["BoardHeight"];
        }
        else
        {
            boardWidth = obj["BoardSize"];
            boardHeight = obj["BoardSize"];
        }

        if (obj["RackSize"] != null)
        {
            rackSize = obj["RackSize"];
        }

        if(obj["TurnLimit"] != null)
        {
            turnLimit = obj["TurnLimit"];
        }

        if(obj["CampaignId"] != null)
        {
            campaignId = obj["CampaignId"];
            levelId = obj["LevelId"];
        }

        dictionaryWordCheck = DictionaryWordCheck.Instance;
        // Both players must be built before the played tiles below, since each PlayedTile is
        // resolved against player1 and player2.
        player1 = new Player(obj["Player1"].AsObject, 1, GameManager.Instance.userData.serverUser.UserId, this);
        player2 = new Player(obj["Player2"].AsObject, 2, GameManager.Instance.userData.serverUser.UserId, this);

        isPassAndPlay = player1.UserId == player2.UserId;
        isUniqueOpponent = obj["IsUniqueOpponent"].AsBool;
        turnLog = new TurnLog(obj["TurnLog"].AsObject, this);
        letterBag = new LetterBag(obj["LetterBag"].AsObject);
        currentTurn = obj["Turn"];
        winLossStatus = obj["WinLossStatus"];
        if (obj["PendingExtension"] != null)
        {
            pendingExtension = obj["PendingExtension"];
        }

        // The indexes are only read when a last word exists, and they stay an empty list
        // otherwise.
        JSONNode lastPlayedWordNode = obj["LastPlayedBoardWord"];
        if(lastPlayedWordNode == null)
        {
            lastPlayedWord = null;
        }
        else
        {  
            lastPlayedWord = new BoardWord(lastPlayedWordNode.AsObject);
        }
        lastPlayedIndexes = new List<int>();
        if(lastPlayedWord != null) {
            JSONNode lastPlayedIndexesNode = obj["LastPlayedIndexes"];
            // Saves without LastPlayedIndexes count every letter of the word as placed: a
            // four-letter word gives [0, 1, 2, 3].
            if(lastPlayedIndexesNode == null) {
                // first played letter comes from rack
                for(int i = 0; i < lastPlayedWord.word.Length; i++) {
                    lastPlayedIndexes.Add(i);
                }
            } else {
                foreach(JSONNode n in lastPlayedIndexesNode.AsArray) {
                    lastPlayedIndexes.Add(n);
                }
            }
        }

        // Each boost is rebuilt by BoostManager.GetBoost, which receives this game.
        boosts = Serialization.ConvertFromJsonArray<Boost>(obj["Boosts"].AsArray, (node) => 
        {
            return BoostManager.GetBoost(node.AsObject, this);
        });

        boardSquares = new SpecialBoardTileType[boardHeight, boardWidth];
        playedTiles = new PlayedTile[boardHeight, boardWidth];
        // The board is stored as nested objects keyed "r<row>" then "c<column>". A missing or
        // empty square string becomes None through StringToSpecialBoardTileType, and a missing
        // played-tile entry leaves the cell null.
        JSONObject boardSquareList = obj["BoardSquares"].AsObject;
        JSONObject playedTileList = obj["PlayedTiles"].AsObject;
        for(int r = 0; r < boardHeight; r++) {
            JSONObject boardSquareRow = boardSquareList["r" + r].AsObject;
            JSONObject playedTileRow = playedTileList["r" + r].AsObject;
            for(int c = 0; c < boardWidth; c++) {
                string boardSquare = boardSquareRow["c" + c];
                JSONNode playedTile = playedTileRow["c" + c];
                boardSquares[r,c] = StringToSpecialBoardTileType(boardSquare);
                if(playedTile != null)
                {
                    playedTiles[r,c] = new PlayedTile(playedTile.AsObject, player1, player2);
                }
            }
        }

        // Timestamps are read as doubles and truncated to long.
        timestamp = (long)obj["Timestamp"].AsDouble;
        creationTimestamp = (long)obj["CreationTimestamp"].AsDouble;

        // TurnStarted is stored as 1 or 0; old saves without it start the turn fresh.
        if (obj["TurnStarted"] == null)
        {
            turnStarted = false;
        }
        else
        {
            turnStarted = obj["TurnStarted"].AsInt > 0;
        }
        
        moveslogMessages = Serialization.ConvertFromJsonArray<MovesLogMessage>(
            obj["MovesList"].AsArray,
            delegate(JSONNode item) 
            { 
                return new MovesLogMessage(item.AsObject); 
            });

        creationTimestamp = (long)obj["CreationTimestamp"].AsDouble;

        // Saves without a GameGuid are given a new random one when they are loaded.
        if(obj["GameGuid"] != null)
        {
            gameGuid = obj["GameGuid"];
        }
        else
        {
            gameGuid = Guid.NewGuid().ToString();
        }

        // The mode stays Unknown when the key is absent, or when parsing the string throws
        // ArgumentException, which is logged.
        gameStartMode = GameStartMode.Unknown;
        try
        {
            if(obj["GameStartMode"] != null)
            {
                gameStartMode = ((string)obj["GameStartMode"]).ToEnum<GameStartMode>();
            }
        }
        catch(ArgumentException)
        {
            BLLogger.LogError("Unknown Game Mode:" + obj["GameStartMode"]);
        }

        areFBFriends = obj["FBFriends"].AsBool;
        wasTimeout = false;
        if (obj["WasTimeout"] != null)
        {
            wasTimeout = obj["WasTimeout"].AsBool;
        }

        // A queued move is stored as its due time "TS" in epoch milliseconds and the move itself
        // "M", rebuilt through Move.getMove against this game.
        if(obj["QueuedMove"] != null) {
            QueuedMove = new Tuple<long, Move>((long)obj["QueuedMove"]["TS"].AsDouble, Move.getMove(obj["QueuedMove"]["M"].AsObject, this));
        } else {
            QueuedMove = null;
        }

        // Runs last, once the whole state is restored, so a loaded game in which the remote player
        // has been idle too long is resigned for them right away.
        TryAutoResignOpponent();
    }
    
    public bool AreFBFriends
    {
        get
        {
            return areFBFriends;
        }
    }

    public string GameId
    {
        get
        {
            return gameId;
        }
    }

    public int BoardWidth
    {
        get { return boardWidth; }
    }

    public int BoardHeight
    {
        get { return boardHeight; }
    }

    public int RackSize
    {
        get { return rackSize; }
    }

    public int TurnLimit
    {
        get { return turnLimit; }
    }

    public string CampaignId
    {
        get { return campaignId; }
    }

    public string CampaignLevelId
    {
        get { return levelId; }
    }

    public string WinLossStatus
    {
        get { return winLossStatus; }
        set { winLossStatus = value; }
    }

    public bool IsPendingExtension
    {
        get { return pendingExtension; }
    }

    public Player CurrentPlayer
    {
        get
        {
            // getPlayerNumber maps 1 to player1 and any other value to player2.
            return getPlayerNumber(currentTurn);
        }
    }
    
    public Player OtherPlayer
    {
        get
        {
            // 3 - currentTurn turns 1 into 2 and 2 into 1.
            return getPlayerNumber(3 - currentTurn);
        }
    }
    
    public LetterBag LetterBag
    {
        get
        { 
            return this.letterBag; 
        }
        set
        {
            this.letterBag = value;
        }
    }

    public bool IsGameOver
    {
        get
        {
            return winLossStatus != string.Empty;
        }
    }

    public bool IsPassAndPlay
    {
        get { return isPassAndPlay; }
    }

    public int TurnNumber
    {
        get { return turnLog.TurnNumber; }
    }

    public int LocalPlayerTurnNumber
    {
        get { return turnLog.LocalPlayerTurnNumber; }
    }

    public int MoveNumberThisTurn
    {
        get { return turnLog.MoveNumberThisTurn; }
    }

    public bool IsUniqueOpponent
    {
        get { return isUniqueOpponent; }
    }

    public string GameGuid
    {
        get { return gameGuid; }
    }

    public GameStartMode GameStartMode
    {
        get { return gameStartMode; }
    }

    public bool IsTutorialGame
    {
        get { return tutorialSettings != null; }
    }

    public ChampTutorial GetTutorialSettings
    {
        get { return tutorialSettings; }
    }

    public bool WasTimeout
    {
        get { return wasTimeout; }
    }

    /// <summary>
    /// Item1 is the epoch-millisecond time at which an AI move becomes due, and Item2 is that move.
    /// It is null when nothing is queued, and it is cleared by ApplyMove(NormalMove) and by any
    /// end-turn move.
    /// </summary>
    public Tuple<long, Move> QueuedMove { get; private set; }
    public float LetterBagProgress
    {
        get
        {
            // Counts the letters still to come, which is the bag queue plus the smaller of the two
            // available-rack counts, and divides by the queue plus all dealt letters less a fixed
            // 7. For example, a queue of 50, a smaller rack of 5 and 40 dealt give 1 - 55/83,
            // about 0.34, and the value rises as the bag empties.
            float letterTotal = (LetterBag.LetterQueue.Length + Mathf.Min(player1.Rack.AvailableLetters.Count, player2.Rack.AvailableLetters.Count));
            float dealt = LetterBag.LetterQueue.Length + LetterBag.DealtLetters - 7;
            return 1f - (letterTotal / dealt);
        }
    }

    public Player LocalPlayer
    {
        get
        {
            // In pass-and-play both slots belong to the device, so the local player is whoever is
            // to move. Otherwise it is the first slot flagged IsLocalPlayer, or null if neither
            // is.
            if (isPassAndPlay)
            {
                return CurrentPlayer;
            }
            else
            {
                return getPlayerNumber(1).IsLocalPlayer
                            ? getPlayerNumber(1)
                            : getPlayerNumber(2).IsLocalPlayer ? getPlayerNumber(2) : null;
            }
        }
    }

    public Player RemotePlayer
    {
        get
        {
            // Mirrors LocalPlayer: in pass-and-play it is the player waiting, otherwise the first
            // slot not flagged local.
            if (isPassAndPlay)
            {
                return OtherPlayer;
            }
            else
            {
                return !getPlayerNumber(1).IsLocalPlayer
                            ? getPlayerNumber(1)
                            : !getPlayerNumber(2).IsLocalPlayer
                                ? getPlayerNumber(2)
                                : null;
            }
        }
    }
    
    public void SetGameId(string _gameId)
    {
        this.gameId = _gameId;
    }

    /// <summary>
    /// Copies the configured size, rack size and turn limit, and takes the next serial number; the
    /// board arrays are built later by InitCommon.
    /// </summary>
    private void InitBoard(GameSettingsConfig settings)
    {
        boardWidth = settings.BoardConfig.Width;
        boardHeight = settings.BoardConfig.Height;
        rackSize = settings.RackSize;
        turnLimit = settings.TurnLimit;
        serialNumber = SerialNumberCounter++;
    }

    /// <summary>
    /// Shared setup for the campaign and regular constructors: builds the empty board from
    /// settings, creates a fresh bag and turn log, starts at turn 1 and begins filling both racks.
    /// </summary>
    private void InitCommon(WordsUser opponent, GameSettingsConfig settings, GameStartMode _gameStartMode)
    {
        this.dictionaryWordCheck = DictionaryWordCheck.Instance;
        
        this.winLossStatus = string.Empty;
        pendingExtension = false;
        
        this.isPassAndPlay = player1.UserId == player2.UserId;
        // The opponent must be non-null here, because its userId is read to decide uniqueness.
        this.isUniqueOpponent = GameManager.Instance.userData.IsOpponentUnique(opponent.userId);
        this.boardSquares = new SpecialBoardTileType[this.boardHeight, this.boardWidth];
        playedTiles = new PlayedTile[this.boardHeight, this.boardWidth];

        // Every square is set to None first, so that only configured special tiles carry a bonus.
        for(int i = 0; i < this.boardHeight; i++)
        {
            for(int j = 0; j < this.boardWidth; j++)
            {
                boardSquares[i, j] = SpecialBoardTileType.None;
            }
        }

        List<SpecialBoardTile> bonusTileCoordinates = settings.BoardConfig.specialTiles;
        for(int i = 0; i < bonusTileCoordinates.Count; i++)
        {
            SpecialBoardTileType type = bonusTileCoordinates[i].tileType;
            int x = bonusTileCoordinates[i].row - 1;
            int y = bonusTileCoordinates[i].column - 1;
            if(x < boardHeight && y < boardWidth)
            {
                boardSquares[x,y] = type;
            }
        }

        this.letterBag = new LetterBag();
        turnLog = new TurnLog(this);
        this.currentTurn = 1;

        boosts = new List<Boost>();
        moveslogMessages = new List<MovesLogMessage>();
        gameStartMode = _gameStartMode;
        areFBFriends = false;

        wasTimeout = false;

        // The rack fill runs as a coroutine on BoardMechanic and is not awaited, so both racks may
        // still be filling after the constructor returns.
        BoardMechanic.Instance.StartCoroutine(FillRacks());
        
        QueuedMove = null;
    }

    /// <summary>
    /// Gives whole seconds since the player's last end-turn move. It returns 0 for the current-time
    /// placeholder and for a timestamp of 0 or less; otherwise, with now at 1,000,000 ms and the
    /// move at 940,500 ms, integer division gives 59.
    /// </summary>
    public int GetSecondsSinceLastEndTurnMove(Player player)
    {
        long endTurnTimestamp = turnLog.GetLastEndTurnMoveTime(player);
        if(endTurnTimestamp == Move.CurrentTimePlaceholder)
        {
            return 0;
        }
        if(endTurnTimestamp > 0) 
        {
            return (int)((Epoch.CurrentMillsecond() - endTurnTimestamp) / 1000);
        }
        return 0;
    }

    /// <summary>
    /// Only acts while the remote player is to move and the game is running. It measures the time
    /// since the local player's last end-turn move, which is how long the remote side has left its
    /// turn open, against the stale threshold; SmartMatch games use their own threshold. It returns
    /// true when it resigned the opponent.
    /// </summary>
    public bool TryAutoResignOpponent()
    {
        if(this.CurrentPlayer == RemotePlayer && !IsGameOver)
        {
            int resignSeconds = GameManager.Instance.designInformation.ResignStaleGameThresholdSeconds;
            if(GameStartMode == GameStartMode.SmartMatch)
            {
                resignSeconds = GameManager.Instance.designInformation.ResignStaleSmartmatchThresholdSeconds;
            }
            
            if(GetSecondsSinceLastEndTurnMove(LocalPlayer) > resignSeconds)
            {
                AutoResignOpponent();
                return true;
            }
        }
        return false;
    }

    private void AutoResignOpponent()
    {
        // The resignation is applied through the save-state manager's ApplyMoveNoSave on a
        // UIManager coroutine, so it finishes after this method returns.
        ResignGameMove move = new ResignGameMove(RemotePlayer, true);
        UIManager.Instance.StartCoroutine(GameManager.Instance.saveStateManager.ApplyMoveNoSave(move, this));
    }

    /// <summary>
    /// The callback reports whether something new happened at the start of the turn. It gets false
    /// when the turn has already started, true when an AI move was applied or queued, and otherwise
    /// whether the current player has unseen actions after the TurnStart powers have run.
    /// </summary>
    public IEnumerator TryStartTurn(Action<bool> callback)
    {
        if(!turnStarted)
        {
            bool aiMove = false;
            yield return WordFinder.Instance.StartCoroutine(CheckForAiMove((res) => aiMove = res));

            if(!aiMove)
            {
                yield return BoardMechanic.Instance.StartCoroutine(CurrentPlayer.ApplyTriggeredPowers(TriggerTime.TurnStart));
                // Set only on the non-AI path, so an AI turn whose move is queued reaches
                // CheckForAiMove again on the next call; QueuedMove being non-null then stops a
                // second move being chosen.
                turnStarted = true;
                callback(CurrentPlayer.UnseenActions.Count > 0);
            }
            else
            {
                callback(true);
            }
        }
        else
        {
            callback(false);
        }
    }

    /// <summary>
    /// A short listing of the game. Reading it has a side effect: if the remote player's id is a
    /// known friend, areFBFriends is set to true for good.
    /// </summary>
    public JSONObject SummaryJSONObject
    {
        get 
        {
            JSONObject game = new JSONObject();
            if(gameId != null)
            {
                game["GameId"] = gameId;
            }
            
            game["P1"] = player1.SummaryJSONObject;
            game["P2"] = player2.SummaryJSONObject;
            game["P1User"] = player1.UserId;
            game["P2User"] = player2.UserId;
            game["WinLossStatus"] = winLossStatus;
            game["Turn"] = currentTurn;
            
            if(lastPlayedWord != null)
            {
                game["LastPlayedWord"] = lastPlayedWord.word;
            }

            // Values of 1000 or less are written as the literal placeholder string instead of a
            // number.
            if (creationTimestamp <= 1000) // Extra check to fix old games created before Creation Timestamp guaranteed;
            {
                game["CreationTimestamp"] = "ServerValue.Timestamp";
            }
            else
            {
                game["CreationTimestamp"] = creationTimestamp.ToString();
            }

            game["GameGuid"] = gameGuid;

            game["GameStartMode"] = gameStartMode.ToString();

            // set them as a friend if on our fb friends list
            if (FBManager.Instance.IsKnownFriend(this.RemotePlayer.UserId))
            {
                this.areFBFriends = true;
            }
            
            game["FBFriends"] = this.areFBFriends;

            game["WasTimeout"] = this.wasTimeout;

            // Only a summary of the queued move is exposed: its due time, its score if it is a
            // NormalMove (otherwise 0), and whether it is a RejectMove.
            if(QueuedMove != null) {
                JSONObject jqm = new JSONObject();
                jqm["TS"] = QueuedMove.Item1.ToString();
                int points = 0;
                if (QueuedMove.Item2 is NormalMove) {
                    points = (QueuedMove.Item2 as NormalMove).getScore();
                }
                jqm["Points"] = points;
                jqm["Rejection"] = (QueuedMove.Item2 as RejectMove) != null;

                game["QueuedMove"] = jqm;
            }

            // Counts completed rounds of two moves-turns: a TurnNumber of 7 gives (7 - 1) / 2 = 3.
            game["TurnsPlayed"] = (this.TurnNumber-1)/2;

            // Flags games against an AI or a matchmaking placeholder with NoPush.
            if(this.RemotePlayer.IsAI || this.RemotePlayer.IsMatchmakingPlaceholderUser())
            {
                game["NoPush"] = 1;
            }

            return game;
        }
    }

    /// <summary>
    /// Changes a player's skin only when it differs from the one their user has equipped for their
    /// champ; slots without a user are left alone.
    /// </summary>
    public void UpdateSkins() {
        if(player1.HasUser) {
            Skin player1Skin = player1.User.GetEquippedSkin(player1.Champ);
            if(player1.Skin != player1Skin) {
                player1.SetSkin(player1Skin);
            }
        }
        if(player2.HasUser) {
            Skin player2Skin = player2.User.GetEquippedSkin(player2.Champ);
            if(player2.Skin != player2Skin) {
                player2.SetSkin(player2Skin);
            }
        }
    }
    
    /// <summary>
    /// The full snapshot read back by the JSON constructor. Its key names and nesting must stay in
    /// step with that constructor, and like SummaryJSONObject it may set areFBFriends while being
    /// read.
    /// </summary>
    public JSONObject DetailJSONObject
    {
        get
        {
            JSONObject game = new JSONObject();
            
            if(gameId != null)
            {
                game["GameId"] = gameId;
            }
            game["SaveVersion"] = saveVersion;
            game["Player1"] = player1.DetailJSONObject;
            game["Player2"] = player2.DetailJSONObject;
            game["TurnLog"] = turnLog.AsJSONObject;
            game["LetterBag"] = letterBag.AsJSONObject;
            game["BoardWidth"] = boardWidth;
            game["BoardHeight"] = boardHeight;
            game["RackSize"] = rackSize;
            game["TurnLimit"] = turnLimit;

            // Campaign ids are written only when set, so the loader reads them only when
            // CampaignId is present.
            if(!string.IsNullOrEmpty(campaignId))
            {
                game["CampaignId"] = campaignId;
                game["LevelId"] = levelId;
            }

            game["P1User"] = player1.UserId;
            game["P2User"] = player2.UserId;
            game["WinLossStatus"] = winLossStatus;
            game["PendingExtension"] = pendingExtension;
            game["Turn"] = currentTurn;
            game["IsUniqueOpponent"] = isUniqueOpponent.ToString();

            if (this.lastPlayedWord != null)
            {
                game["LastPlayedBoardWord"] = this.lastPlayedWord.AsJSONObject;
                JSONArray lastPlayedIndexesJSON = new JSONArray();
                foreach(int i in this.lastPlayedIndexes) {
                    lastPlayedIndexesJSON.Add(i);
                }
                game["LastPlayedIndexes"] = lastPlayedIndexesJSON;
            }

            if (creationTimestamp <= 1000) // Extra check to fix old games created before Creation Timestamp guaranteed;
            {
                game["CreationTimestamp"] = "ServerValue.Timestamp";
            }
            else
            {
                game["CreationTimestamp"] = creationTimestamp.ToString();
            }
            
            // Plain squares are written as an empty string, which StringToSpecialBoardTileType
            // turns back into None. Empty played cells are simply left out of their row object.
            JSONObject boardSquareList = new JSONObject();
            for (int r = 0; r < boardHeight; r++) 
            {
                JSONObject boardSquareRow = new JSONObject();
                for(int c = 0; c < boardWidth; c++) 
                {
                    boardSquareRow["c" + c] = SpecialBoardTileTypeToString(boardSquares[r,c]);
                }
                boardSquareList["r" + r] = boardSquareRow;
            }
            game["BoardSquares"] = boardSquareList;
            
            JSONObject playedTileList = new JSONObject();
            for (int r = 0; r < boardHeight; r++) 
            {
                JSONObject playedTileRow = new JSONObject();
                for(int c = 0; c < boardWidth; c++) 
                {
                    if(playedTiles[r,c] != null) 
                    {
                        playedTileRow["c" + c] = playedTiles[r,c].AsJSONObject;
                    }
                }
                playedTileList["r" + r] = playedTileRow;
            }
            game["PlayedTiles"] = playedTileList;
            
            game["Boosts"] = Serialization.ConvertToJsonArray<Boost>(boosts, (b) => 
            {
                return b.AsJSONObject;
            });

            // Stored as 1 or 0, the form the loader tests with AsInt > 0.
            game["TurnStarted"] = turnStarted ? 1 : 0;

            game["MovesList"] = Serialization.ConvertToJsonArray<MovesLogMessage>(
                moveslogMessages,
                (MovesLogMessage item) => { return item.AsJSONObject; } );

            game["GameGuid"] = gameGuid;
            
            game["GameStartMode"] = gameStartMode.ToString();

            // set them as a friend if on our fb friends list
            if (FBManager.Instance.IsKnownFriend(this.RemotePlayer.UserId))
            {
                this.areFBFriends = true;
            }
            
            game["FBFriends"] = this.areFBFriends;

            game["WasTimeout"] = this.wasTimeout;

            // Unlike the summary, this writes the whole queued move so it can be rebuilt on load.
            if(QueuedMove != null) {
                JSONObject jqm = new JSONObject();
                jqm["TS"] = QueuedMove.Item1.ToString();
                jqm["M"] = QueuedMove.Item2.AsJSONObject;

                game["QueuedMove"] = jqm;
            }

            return game;
        }
    }
    
    /// <summary>
    /// Fills player1 and then player2 one after the other, each against the current board, the
    /// bonus squares, its own champ's score grid and the opponent passed as the second argument.
    /// The callback hands the refilled rack to ApplyRackRefill.
    /// </summary>
    private IEnumerator FillRacks()
    {
        yield return BoardMechanic.Instance.StartCoroutine(Player.FillRackBetter(player1, player2, letterBag, player1.Rack, GetCurrentGrid(), GetBonusTiles(), GetScoreGrid(player1.Champ), (r, _) => player1.ApplyRackRefill(r, _)));
        yield return BoardMechanic.Instance.StartCoroutine(Player.FillRackBetter(player2, player1, letterBag, player2.Rack, GetCurrentGrid(), GetBonusTiles(), GetScoreGrid(player2.Champ), (r, _) => player2.ApplyRackRefill(r, _)));
    }
    
    public Tuple<BoardWord, List<int>> GetLastPlayedWord()
    {
        // Returns the live field values rather than copies, so changing the list also changes the
        // game's record.
        return new Tuple<BoardWord, List<int>>(this.lastPlayedWord, this.lastPlayedIndexes);
    }

    public Player getPlayerNumber(int player_number)
    {
        if(player_number == 1)
        {
            return this.player1;
        }
        else
        {
            return this.player2;
        }
    }

    /// <summary>
    /// Picks uniformly among squares that have no bonus type and no tile; UnityEngine.Random.Range
    /// with int arguments leaves out the upper bound. It throws when every square is covered or
    /// carries a bonus.
    /// </summary>
    public Tuple<int, int> GetRandomEmptyNoBonusBoardTile()
    {
        List<Tuple<int, int>> options = new List<Tuple<int, int>>();

        for (int i = 0; i < boardHeight; ++i)
        {
            for (int j = 0; j < boardWidth; ++j)
            {
                if (boardSquares[i, j] == SpecialBoardTileType.None &&
                    getPlayedTileAt(i, j) == null)
                {
                    options.Add(new Tuple<int, int>(i, j));
                }
            }
        }

        if (options.Count == 0)
        {
            throw new Exception("No Options available for Bonus tile");
        }

        int index = UnityEngine.Random.Range(0, options.Count);
        return options[index];
    }

    /// <summary>
    /// Returns null when the player is not the one to move, returns the move when it is legal, and
    /// throws otherwise. The player's proposed move is fetched before the turn check.
    /// </summary>
    public NormalMove GetProposedMove(Player player)
    {
        NormalMove move = player.GetProposedMove();

        if (player != CurrentPlayer)
        {
            return null;
        }
        else if (move.isLegalMove())
        {
            return move;
        }

        throw new Exception("Invalid move");
    }

    /// <summary>
    /// Applies a word play in steps. It refills the rack against the board as it will look after
    /// the move, then records the word, places the tiles, adds the score and rewards, and logs the
    /// move through AddMove. It finally tries to start the next turn.
    /// </summary>
    public IEnumerator ApplyMove(NormalMove normalMove)
    {
        QueuedMove = null;
        Player player = normalMove.Player;
        // These are copies with the new letters applied, because playedTiles is not updated until
        // later; the rack refill must see the board as it will be after the move.
        string[,] updatedGrid = GetCurrentGrid();
        int[,] updatedScores = GetScoreGrid(player.Champ);
        MoveSummary moveSummary = normalMove.getMoveSummary();
        foreach(ProposedLetter proposedLetter in normalMove.getTurns()) {
            updatedGrid[proposedLetter.r, proposedLetter.c] = proposedLetter.letter;
            updatedScores[proposedLetter.r, proposedLetter.c] = GetScoreGridAt(player.Champ, proposedLetter.r, proposedLetter.c, proposedLetter.letter);
        }

        Rack baseRack = new Rack(player.Rack.AsJSONObject, player);
        if(IsTutorialGame) {
            // The tutorial refills in a plain way from the bag, without the opponent-aware
            // FillRackBetter used below.
            player.Rack.RemoveProposedLetters();

            if (UIManager.Instance.IsPageActive(MenuPages.InGamePage))
            {
                player.Rack.ForceSyncAndCompressRack(BoardMechanic.Instance.boardVisualCreation.BoardRack);
            }

            Player.FillRack(letterBag, player.Rack);
            player.ApplyRackRefill(player.Rack, letterBag); // the only reason we can do this is because this is a tutorial
        } else {
            Player otherPlayer = (player == this.LocalPlayer) ? this.RemotePlayer : this.LocalPlayer;
            yield return BoardMechanic.Instance.StartCoroutine(Player.FillRackBetter(player, otherPlayer, letterBag, player.Rack, updatedGrid, GetBonusTiles(), updatedScores, (r, _) => player.ApplyRackRefill(r, _)));
        }
        

        // PreAddMove clears lastPlayedWord on an end-turn move, so the new word must be assigned
        // after it.
        PreAddMove(normalMove);
        
        this.lastPlayedWord = normalMove.BoardWord();
        this.lastPlayedIndexes = normalMove.PlayedIndexes();

        // Both messages name CurrentPlayer, which is still the mover only because AddMove, which
        // flips the turn, has not run yet.
        string message = CurrentPlayer.Name + " Played <color=white>" + lastPlayedWord.word.ToUpper() + "</color> for " + lastPlayedWord.score + " points";
        string cleanMessage = CurrentPlayer.Name + " Played " + lastPlayedWord.word.ToUpper() + " for " + lastPlayedWord.score + " points";
        MoveMadeAnimAction animAction = new MoveMadeAnimAction(this, CurrentPlayer, cleanMessage);
        moveslogMessages.Add(new MovesLogMessage(message, CurrentPlayer, true));
        
        foreach (ProposedLetter proposedLetter in normalMove.getTurns())
        {
            playedTiles[proposedLetter.r, proposedLetter.c] = new PlayedTile(CurrentPlayer, proposedLetter.letter);
            // A rack index of -1 marks a letter that did not come from the rack. A letter that did
            // come from the rack is matched to any TileBoost bound to the same rack index, which
            // then becomes pinned to the square where the letter landed.
            if(proposedLetter.rackIndex != -1) {
                // Play-Through or interact with another booster
                foreach(Boost b in boosts) {
                    if(b.GetTypeCode() == TileBoost.TypeCode) {
                        TileBoost tb = b as TileBoost;
                        if(tb.RackIndex == proposedLetter.rackIndex) {
                            tb.SetLetter(proposedLetter.letter, proposedLetter.r, proposedLetter.c); // will set the TTL to -1
                        }
                    }
                }
            }
        }
        
        // The multiplier from DoubleNextWord is applied and then reset: 23 points at a multiplier
        // of 2 adds 46, cast back to int. The word record keeps the unmultiplied 23.
        int score = (int)(moveSummary.points * CurrentPlayer.NextTurnBonusMultiplier);
        CurrentPlayer.NextTurnBonusMultiplier = 1;
        player.AddPoints(score);
        player.RegisterWordAndScore(moveSummary.primaryWord, moveSummary.points);

        ItemGroup rewards = null;
        // XP rewards, doobers, objective events and word stats apply only to players with a user,
        // and never in the tutorial.
        if(player.HasUser && !IsTutorialGame) 
        {
            int totalMoveOccurence = player.User.IncrementAndGetNewChampMoveOccurence(player.Champ.ChampId);
            rewards = RewardTierManager.Instance.GetMoveXpRewardForOccurence(totalMoveOccurence);
            player.User.AddItemGroup(new AddItemContext(player.Champ), rewards, 1);
            if(UIManager.Instance.IsPageActive(MenuPages.InGamePage))
            {
                UIManager.Instance.DoIfActive<InGamePage>((page) =>
                {
                    page.SpawnDoobersFromPlayButton(rewards, 1, 0);
                });
            }
            else
            {
                UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(rewards, 1);
            }

            ObjectiveEvents.RegisterMakeMoveEvent(normalMove, moveSummary);
            player.User.Stats.RegisterWordPlayed(moveSummary.primaryWord, moveSummary.points);
        }
        
        AddMove(normalMove, rewards);
        animAction.SetMoveIndices(turnLog.GetLastMoveIndices());

        // In both branches the animation goes to the player who did not move: after a turn flip
        // CurrentPlayer is that opponent, and without one (for example at game over) it is
        // OtherPlayer.
        if(animAction.Player == CurrentPlayer)
        {
            OtherPlayer.AnimQueue.AddAction(animAction);
        }
        else
        {
            CurrentPlayer.AnimQueue.AddAction(animAction);
        }

        if(!normalMove.Player.IsAI)
        {
            UIManager.Instance.DoIfActive<InGamePage>((page) =>
            {
                if(page.GetLastRefreshedGame() != null && page.GetLastRefreshedGame().gameId == normalMove.Player.Game.gameId)
                {
                    page.SetAnimateMove(normalMove);
                }
            });
        }
                
        GameManager.Instance.eventManager.OnWordPlayed.Invoke(normalMove.Player, moveSummary.points);

        // Starts the next turn right away, which may let an AI opponent move. This is skipped in
        // the tutorial and when the remote player has a campaign AI id.
        if(!IsTutorialGame && this.RemotePlayer.campaignAiId == null) {
            yield return BoardMechanic.Instance.StartCoroutine(TryStartTurn((_) => {}));
        }
    }

    /// <summary>
    /// Swaps rack letters with the bag. When the bag can cover the swap, the refill is planned on a
    /// copy of the bag and the swapped letters then go back into the live bag. Otherwise letters
    /// are traded one at a time.
    /// </summary>
    public IEnumerator ApplyMove(SwapTileMove stmove) 
    {
        PreAddMove(stmove);

        List<string> lettersToSwap = new List<string>();
        foreach(int letterIndex in stmove.LetterIndexes) {
            // Letters are looked up from the current player's rack by index before anything
            // changes it.
            lettersToSwap.Add(CurrentPlayer.Rack.Letters[letterIndex]);
        }
        List<string> holdingArea = new List<string>(lettersToSwap); // We need to handle putting the tiles back at the end of the swap
        
        // A copy of the bag is made by round-tripping through JSON, so the planned refill draws
        // from the copy and not from the live bag.
        LetterBag lb = new LetterBag(letterBag.AsJSONObject);
        
        if(stmove.GuaranteeDifferent) 
        { 
            // We need to draw the replacement tiles first
            List<string> removed = lb.RemoveMatchingTiles(lettersToSwap); // Move these to the back
            // The tiles set aside are kept in holdingArea and returned to the live bag with the
            // swapped letters afterwards.
            holdingArea.AddRange(removed);
        }
        // Swapping three letters when the copied bag holds only two falls through to the simple
        // per-letter swap below.
        if (lb.RemainingCount >= lettersToSwap.Count) 
        { 
            // Deep copy of rack in case the player doesn't have anything to play and the algorithm fails
            Rack baseRack = new Rack(stmove.Player.Rack.AsJSONObject, stmove.Player);
            // Set letters to be swapped to null
            foreach(int letterIndex in stmove.LetterIndexes) 
            {
                // Emptied slots tell FillRackBetter which positions to refill; the player's real
                // rack is left as it is.
                baseRack.Letters[letterIndex] = null;
            }
            Player otherPlayer = (stmove.Player == LocalPlayer) ? RemotePlayer : LocalPlayer;
            yield return BoardMechanic.Instance.StartCoroutine(Player.FillRackBetter(stmove.Player, otherPlayer, lb, baseRack, GetCurrentGrid(), GetBonusTiles(), GetScoreGrid(stmove.Player.Champ), (r, _) => stmove.Player.ApplyRackRefill(r, _)));
            // Replace the tiles we're swapping back into the bag, then we can finally finalize the swap
            letterBag.AddTiles(holdingArea);
            // Shuffling mixes the returned letters back in instead of leaving them grouped
            // together.
            letterBag.ShuffleBag();
        }
        else
        {
            // This is the most basic way in Words of doing a tile swap
            for(int i = 0; i < lettersToSwap.Count; ++i)
            {
                CurrentPlayer.Rack.Letters[stmove.LetterIndexes[i]] = letterBag.SwapTileFor(lettersToSwap, i, stmove.GuaranteeDifferent);
            }
        }

        // A swap with a power number gets its log message from AddMove's power handling, so only a
        // swap without one (PowerNumber == -1) writes its own message and animation here.
        if(stmove.PowerNumber == -1) 
        {
            // If PowerNumber is not -1, then it is from a power that filters out the action on it's own. In this case, we manually add the message.
            string message = CurrentPlayer.Name + " swapped their tiles";
            moveslogMessages.Add(new MovesLogMessage(CurrentPlayer.Name + " swapped their tiles", CurrentPlayer, true));
            MoveMadeAnimAction animAction = new MoveMadeAnimAction(this, CurrentPlayer, message);
            AddMove(stmove);
            
            animAction.SetMoveIndices(turnLog.GetLastMoveIndices());
            CurrentPlayer.AnimQueue.AddAction(animAction);
        } 
        else 
        {
            AddMove(stmove);
        }
    
    }

    public IEnumerator ApplyMove(TrueSwapMove tsmove) 
    {
        PreAddMove(tsmove);
        // The rack slot changes only when the bag reports the swap happened, but the move is
        // recorded either way.
        bool didSwap = letterBag.SwapTileFor(tsmove.Letter, tsmove.LetterIndex, tsmove.LetterToSwapFor);
        if(didSwap) {
            CurrentPlayer.Rack.Letters[tsmove.LetterIndex] = tsmove.LetterToSwapFor;
        }
        AddMove(tsmove);
        yield break;
    }

    public IEnumerator ApplyMove(NTileDetectorHighlightMove ntmove) 
    {
        PreAddMove(ntmove);
        Effect effect = new NTileDetectorHighlightEffect(ntmove.TileCount, ntmove.MovesCount, ntmove.ShowLetters);
        
        // Effects added by ApplyMove last only for the mover's turn, because AddMove clears the
        // current player's effects when an end-turn move is recorded.
        CurrentPlayer.AddEffect(effect);
        AddMove(ntmove);
        yield break;
    }

    /// <summary>
    /// Ends the game in favour of the other slot. A timeout resignation is logged as a forfeit and
    /// gets no animation; otherwise the animation is queued for the resigner's opponent.
    /// </summary>
    public IEnumerator ApplyMove(ResignGameMove move) 
    {
        PreAddMove(move);
        resign(move.Player);

        wasTimeout = move.WasTimeout;
        string message = move.Player.Name + " resigned";
        if (wasTimeout)
        {
            message = move.Player.Name + " forfeited";
        }
        moveslogMessages.Add(new MovesLogMessage(message, move.Player, true));

        MoveMadeAnimAction animAction = null;
        if(!wasTimeout)
        {
            animAction = new MoveMadeAnimAction(this, move.Player, message);
        }
        AddMove(move);
        
        if(animAction != null)
        {
            animAction.SetMoveIndices(turnLog.GetLastMoveIndices());
        
            move.Player.OtherPlayer.AnimQueue.AddAction(animAction);
        }
        yield break;
    }

    /// <summary>
    /// Only advances the log. The tutorial uses it to pad early turns, and OnBuyExtension uses it
    /// to hand the turn back.
    /// </summary>
    public IEnumerator ApplyMove(NullMove move) 
    {
        PreAddMove(move);
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(PassMove move)
    {
        PreAddMove(move);

        string message = CurrentPlayer.Name + " passed their turn";
        moveslogMessages.Add(new MovesLogMessage(CurrentPlayer.Name + " passed their turn", CurrentPlayer, true));

        MoveMadeAnimAction animAction = new MoveMadeAnimAction(this, CurrentPlayer, message);
        AddMove(move);
        animAction.SetMoveIndices(turnLog.GetLastMoveIndices());

        // Same routing as in ApplyMove(NormalMove): the animation reaches the player who did not
        // pass.
        if(animAction.Player == CurrentPlayer)
        {
            OtherPlayer.AnimQueue.AddAction(animAction);
        }
        else
        {
            CurrentPlayer.AnimQueue.AddAction(animAction);
        }

        yield break;
    }

    public IEnumerator ApplyMove(RejectMove move)
    {
        PreAddMove(move);
        // A non-empty status ends the game; RecordEndOfGameSeen then skips completion stats for
        // "Rejected".
        WinLossStatus = "Rejected";
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(ThreeLetterHighlightMove move) 
    {
        PreAddMove(move);
        Effect effect = new LetterDetectorEffect(3, true, move.ShowLetters);
        
        CurrentPlayer.AddEffect(effect);
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(DowsingRodMove move)
    {
        PreAddMove(move);
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(WordFinderMove move) {
        PreAddMove(move);
        Effect effect = new LetterDetectorEffect(0, false, false);

        CurrentPlayer.AddEffect(effect);
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(BonusHighlightMove move) 
    {
        PreAddMove(move);
        Effect effect = new BonusHighlightEffect(0);
        
        CurrentPlayer.AddEffect(effect);
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(DoubleTripleMove move)
    {
        PreAddMove(move);
        SpecialBoardTileType destinationType;
        // The move either names the new square type or asks DesignInformation to upgrade the
        // current one.
        if (move.HasDestinationType)
        {
            destinationType = move.DestinationType;
        }
        else
        {
            destinationType = DesignInformation.GetUpgradedTileType(boardSquares[move.Row, move.Column]);
        }
        boardSquares[move.Row, move.Column] = destinationType;
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(BestPlayMove move) 
    {
        PreAddMove(move);
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(BoardGrowthMove move) 
    {
        PreAddMove(move);
        foreach(BoardGrowthInfo info in move.Growths) 
        {
            boardSquares[info.row, info.column] = info.type;
        }
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(ShootForTheStarsMove move) 
    {
        PreAddMove(move);
        if(!string.IsNullOrEmpty(move.Word)) {
            Effect effect = new ShootForTheStarsEffect(move.Range, move.Word, move.LettersToShow);
            CurrentPlayer.AddEffect(effect);
        }
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(MeteorMove move) 
    {
        PreAddMove(move);
        // MR squares map to a multiplier of 1 in both multiplier tables and, not being None, are
        // skipped by GetRandomEmptyNoBonusBoardTile.
        boardSquares[move.Row, move.Column] = SpecialBoardTileType.MR;
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(BoosterMove move)
    {
        PreAddMove(move);

        // The boost is tied to a rack index with move.Turns as its TTL. GetBoostPointsForIndex
        // adds its points, and playing the letter from that index pins it to a square.
        TileBoost bb = new TileBoost(move.Turns, this, move.RackIndex, move.Points);
        boosts.Add(bb);
        
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(SquareBoostMove move)
    {
        PreAddMove(move);
        
        // A TTL of -1 is never counted down by AddMove, which only lowers positive TTLs and drops
        // a boost at 0, so this boost lasts until something else removes it.
        SquareBoost sb = new SquareBoost(-1, this, move.Row, move.Column, move.Points);
        boosts.Add(sb);
        
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(ThreePointSprinkleMove move)
    {
        PreAddMove(move);

        foreach(PointBoostInfo pInfo in move.Boosts) 
        {
            // TTL is -1 because we want to remove the boost when we play on top of it
            SquareBoost sb = new SquareBoost(-1, this, pInfo.row, pInfo.column, pInfo.points);
            boosts.Add(sb);
        }

        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(WildCardMove move)
    {
        PreAddMove(move);
        CurrentPlayer.Rack.ReplaceLetter(move.RackIndex, move.Letter);
        AddMove(move);
        yield break;
    }
    
    public IEnumerator ApplyMove(MorphLetterMove move)
    {
        PreAddMove(move);
        // Keeps the tile's owner and replaces only its letter; the square must already hold a
        // tile, since its Player is read.
        playedTiles[move.Row, move.Column] = new PlayedTile(playedTiles[move.Row, move.Column].Player, move.NewLetter);
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(HighlightABonusMove move)
    {
        PreAddMove(move);

        Effect effect = new HighlightTilesEffect(move.Coordinates);
        CurrentPlayer.AddEffect(effect);
        AddMove(move);
        yield break;
    }

    /// <summary>
    /// Returns the first HintBestPlayEffect among the current player's active effects, or null when
    /// there is none.
    /// </summary>
    public HintBestPlayEffect GetHintBestPlayEffect() {
        HintBestPlayEffect existingEffect = null;
        // There can only be one instance of this effect on a given players turn
        foreach(Effect eff in CurrentPlayer.ActiveEffects) {
            existingEffect = eff as HintBestPlayEffect;
            if(existingEffect != null) {
                return existingEffect;
            }
        }
        return null;
    }

    public IEnumerator ApplyMove(BestWordSlowRevealMove move) {
        PreAddMove(move);
        HintBestPlayEffect existingEffect = GetHintBestPlayEffect();
        // The first use in a turn reveals one letter and each later use reveals one more. Effects
        // are cleared at the end of the turn, so the count starts again the next turn.
        if(existingEffect == null) {
            // This is the first reveal for this play
            Effect effect = new HintBestPlayEffect(1, false);
            CurrentPlayer.AddEffect(effect);
        } else {
            existingEffect.RevealMoreLetters(1);
        }

        AddMove(move);
        yield break;
    }
    
    public IEnumerator ApplyMove(HintBestPlayMove move) {
        PreAddMove(move);
        Effect effect = new HintBestPlayEffect(move.tileCount);

        CurrentPlayer.AddEffect(effect);
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(DoubleNextWordMove move) {
        PreAddMove(move);
        // Uses multiply together, so two doublings give 4. ApplyMove(NormalMove) uses the
        // multiplier up, and AddMove resets the mover's multiplier to 1 whenever a turn ends.
        CurrentPlayer.NextTurnBonusMultiplier *= move.Multiplier;
        AddMove(move);
        yield break;
    }

    public IEnumerator ApplyMove(PassTurnForPointsMove move)
    {
        PreAddMove(move);

        CurrentPlayer.AddPoints(move.Points);
        AddMove(move);

        yield break;
    }

    public IEnumerator ApplyMove(HighlightPlayableMovesMove move)
    {
        PreAddMove(move);
        Effect effect = new HighlightPlayableMovesEffect(move.MaxWordsShown);

        CurrentPlayer.AddEffect(effect);
        AddMove(move);

        yield break;
    }

    public IEnumerator ApplyMove(HighlightPlayableTilesMove move)
    {
        PreAddMove(move);
        Effect effect = new HighlightPlayableTilesEffect(move.TileTypes);

        CurrentPlayer.AddEffect(effect);
        AddMove(move);
        
        yield break;
    }

    /// <summary>
    /// Runs before an end-turn move is recorded; it drops any queued AI move and the previous
    /// last-played word.
    /// </summary>
    private void PreAddMove(Move move)
    {
        if (move.IsEndTurnMove)
        {
            QueuedMove = null;
            this.lastPlayedWord = null;
        }
    }

    /// <summary>
    /// Runs the best-word search as a coroutine on WordFinder for the current player's rack and
    /// champ. The callback gets a BoardWord built from the winning range, word and score once the
    /// search finishes.
    /// </summary>
    public void GetBestWord(Action<BoardWord> callback) {
        WordFinder.Instance.StartCoroutine(WordFinder.findBestWordOption(
            GetCurrentGrid(),
            GetBonusTiles(),
            GetScoreGrid(CurrentPlayer.Champ),
            CurrentPlayer.Rack.AvailableLetters,
            CurrentPlayer.Champ,
            (bestOption) => {
                string bestWord = bestOption.Item1.Item2;
                WordRange range = bestOption.Item1.Item1;
                callback(new BoardWord(bestWord, range.isRow, range.rowCol, range.min, range.max, bestOption.Item2));
            }));
    }

    /// <summary>
    /// Works like GetBestWord but asks for a word from within topPercentile of the options instead
    /// of the best one.
    /// </summary>
    public void GetGoodWord(float topPercentile, Action<BoardWord> callback) {
        WordFinder.Instance.StartCoroutine(WordFinder.findGoodWordOption(
            GetCurrentGrid(),
            GetBonusTiles(),
            GetScoreGrid(CurrentPlayer.Champ),
            CurrentPlayer.Rack.AvailableLetters,
            CurrentPlayer.Champ,
            topPercentile,
            (goodOption) => {
                string bestWord = goodOption.Item1.Item2;
                WordRange range = goodOption.Item1.Item1;
                callback(new BoardWord(bestWord, range.isRow, range.rowCol, range.min, range.max, goodOption.Item2));
            }));
    }

    /// <summary>
    /// Records a move and applies the bookkeeping it triggers: the power's log entry and charge,
    /// analytics, the game-over check and, for end-turn moves, the turn handover.
    /// </summary>
    public void AddMove(Move move, ItemGroup rewards = null)
    {
        // Resolve Move Actions based on the played power
        PowerUseAnimAction powerUseAnimAction = null;
        bool shouldShowEmoteToast = false;

        // Captured before the turn can flip, so it names the player who did not move.
        Player movedOutboundPlayer = OtherPlayer;

        if(move.PowerNumber > -1)
        {
            // The power is looked up on CurrentPlayer's champ, so the move must come from the
            // player whose turn it is.
            ChampPower power = this.CurrentPlayer.Champ.GetPower(move.PowerNumber);
            MovesLogMessage logMsg = power.GetMovesLogMessage(move);
            if(logMsg != null)
            {
                powerUseAnimAction = new PowerUseAnimAction(this, CurrentPlayer, move.PowerNumber, logMsg.PlainMessage);
                // The power animation reaches the opponent only when they may see the log message
                // and the power shows an emote toast.
                if(logMsg.CanBeSeenBy(OtherPlayer) && power.ShowEmoteToast)
                {
                    shouldShowEmoteToast = true;
                }
                moveslogMessages.Add(logMsg);
            }
            
            CurrentPlayer.SpendCharge(move.PowerNumber);

            if(CurrentPlayer.IsLocalPlayer && !IsTutorialGame)
            {
                ObjectiveEvents.RegisterUsePowerEvent(CurrentPlayer.Champ.powers[move.PowerNumber], CurrentPlayer);
            }
        }

        turnLog.addMove(move);
        if(powerUseAnimAction != null)
        {
            powerUseAnimAction.SetMoveIndices(turnLog.GetLastMoveIndices());
            if(shouldShowEmoteToast)
            {
                movedOutboundPlayer.AnimQueue.AddAction(powerUseAnimAction);
            }
            // Hook directly into the view, too.
            if(!move.Player.IsAI)
            {
                UIManager.Instance.DoIfActive<InGamePage>((page) =>
                {
                    if(page.GetLastRefreshedGame() != null && page.GetLastRefreshedGame().gameId == move.Player.Game.gameId)
                    {
                        page.SetAnimateMove(move);
                    }
                });
            }
        }

        if(!IsTutorialGame && move.Player.IsLocalPlayer)
        {
            AnalyticsManager.Instance.TrackMakeMove(this, move, rewards);
        }
        // Runs before the end-turn handling so that a move which ends the game leaves currentTurn
        // unchanged.
        CheckIfGameOver();

        if(move.IsEndTurnMove) 
        {
            if(CurrentPlayer.HasUser && !IsTutorialGame)
            {
                CurrentPlayer.User.Stats.RegisterTurnPlayed();
            }

            if (!move.Player.IsAI && !IsGameOver && !IsTutorialGame)
            {
                
                bool areLimited = AdsManager.Instance.AreLimited(GameManager.Instance.userData.User);
                bool pendingLevelup = UIManager.Instance.HasPendingLevelup();
                // An interstitial ad is queued only after a human player's end-turn move, while
                // the game continues, outside the tutorial, and when ads are not limited and no
                // level-up is pending.
                if (!areLimited && !pendingLevelup)
                {
                    AdsManager.Instance.AddPendingInterstitial();
                }
            }

            if(!IsGameOver)    
            {
                // reset some bits for the new turn
                CurrentPlayer.EmotesSentThisTurn = 0;
                OtherPlayer.EmotesSentThisTurn = 0;
                CurrentPlayer.NextTurnBonusMultiplier = 1;

                List<Boost> updatedBoosts = new List<Boost>();
                // Positive TTLs count down once per turn: 2 becomes 1 and stays, 1 becomes 0 and
                // is dropped, and -1 is kept unchanged.
                foreach(Boost b in boosts) {
                    // Boosts may have negative TTL values for persistence after minimum turn persistence
                    if(b.TTL > 0) {
                        b.TTL--;
                    }
                    if(b.TTL != 0) {
                        updatedBoosts.Add(b);
                    }
                }
                boosts = updatedBoosts;
                // Effects are cleared while CurrentPlayer is still the mover, just before the turn
                // passes to the other slot.
                CurrentPlayer.ClearEffects();
                currentTurn = (currentTurn == 1) ? 2 : 1;
                turnStarted = false;
            }
        }

        if (move.PowerNumber >= 0 && !IsTutorialGame && move.Player.IsLocalPlayer)
        {
            AnalyticsManager.Instance.TrackPowerUsed(this, move.PowerNumber);
        }
    }

    public Move GetMoveForIndices(Tuple<int, int> indices)
    {
        return turnLog.GetMoveForIndices(indices);
    }

    /// <summary>
    /// Only acts when the current player has an AIPlayer and no move is already queued. It may
    /// reject the game, or asks the AI for a move and either queues it behind the AI's delay or
    /// applies it at once.
    /// </summary>
    private IEnumerator CheckForAiMove(Action<bool> callback)
    {
        AIPlayer aiPlayer = CurrentPlayer.AIPlayer;
        if(aiPlayer != null && QueuedMove == null)
        {
            bool shouldReject = false;

            // choose default skin if they haven't chosen their skin yet (comes in the AI design informatino)
            if(aiPlayer.DefaultSkin != null && CurrentPlayer.Champ == ChampManager.Instance.UnknownChamp)
            {
                shouldReject = aiPlayer.ShouldReject(LocalPlayer.User);

                if(this.gameStartMode == GameStartMode.SmartMatch)
                {
                    shouldReject = false;
                }
                
                if(!shouldReject)
                {
                    CurrentPlayer.SetSkin(aiPlayer.DefaultSkin);
                }
            }

            Move move = null;
            if(shouldReject)
            {
                move = new RejectMove(CurrentPlayer);
            }
            else
            {
                yield return WordFinder.Instance.StartCoroutine(aiPlayer.getMove(CurrentPlayer, (res) => move = res));
            }

            if(move != null)
            {
                if(aiPlayer.CalculationDelay > 0)
                {
                    // A delay of 2.5 seconds makes the move due 2500 ms from now.
                    QueuedMove = new Tuple<long, Move>(Epoch.CurrentMillsecond() + (long)(aiPlayer.CalculationDelay * 1000f), move);
                }
                else
                {
                    yield return BoardMechanic.Instance.StartCoroutine(move.Apply(move.Game));
                }
                callback(true);
            }
            else
            {
                callback(false);
            }
        }
        else
        {
            callback(false);
        }
    }

    public void CheckIfGameOver()
    {
        // With a limit of 10, TurnNumber 21 gives (21 - 1) / 2 = 10, which reaches the limit.
        bool turnsOver = turnLimit > 0 && ((turnLog.TurnNumber - 1) / 2) >= turnLimit;

        // Special condition for campaign -- The AI always continues until they win
        if(turnsOver && this.gameStartMode == GameStartMode.Campaign && LocalPlayer.Score < RemotePlayer.Score)
        {
            pendingExtension = true;
            return;
        }

        bool noteTilesLeft = player1.Rack.IsEmpty || player2.Rack.IsEmpty;
        bool totalPasses = turnLog.GetConsecutivePasses() >= GameManager.Instance.designInformation.PassesToEndGame;

        // The game ends when either rack is empty, when consecutive passes reach the design
        // threshold, or when the turn limit is reached. Rack penalties apply only when the limit
        // is not the cause.
        if(noteTilesLeft|| totalPasses || turnsOver)
        {
            if(!turnsOver)
            {
                UpdatePlayerEndGameScores();    
            }
            
            if(player1.Score > player2.Score)
            {
                winLossStatus = player1.UserId;    
            }
            else if(player2.Score > player1.Score)
            {
                winLossStatus = player2.UserId;    
            }
            // Campaign games must have a winner
            else if(GameStartMode == GameStartMode.Campaign)
            {
                // Fallback in case the extension tile is not present AND there is a tie (essentially never)
                winLossStatus = LocalPlayer.UserId;
            }                
            else
            {
                winLossStatus = "draw";    
            }
        }
    }

    /// <summary>
    /// Each player loses the points left on their own rack, and a player whose rack is empty also
    /// gains the opponent's leftover points. With player1 empty and player2 holding 8 points,
    /// player2 loses 8 and player1 gains 8; only one bonus is given, player1's rack being checked
    /// first.
    /// </summary>
    private void UpdatePlayerEndGameScores()
    {
        int player1PointAdjust = player1.Rack.GetPointsToSubtract;
        int player2PointAdjust = player2.Rack.GetPointsToSubtract;
        player1.AddPoints(-player1PointAdjust);
        player2.AddPoints(-player2PointAdjust);
        if(player1.Rack.IsEmpty)
        {
            player1.AddPoints(player2PointAdjust);
        }
        else if(player2.Rack.IsEmpty)
        {
            player2.AddPoints(player1PointAdjust);
        }
    }

    /// <summary>
    /// Allows one more turn. If the remote player has already moved, a NullMove for them hands the
    /// turn straight back to the local player.
    /// </summary>
    public void OnBuyExtension()
    {
        if(!this.IsPendingExtension) {
            BLLogger.LogError("Buying extension for a game that isn't waiting for it");
            return;
        }
        this.turnLimit++;
        pendingExtension = false;
        if(this.CurrentPlayer == RemotePlayer) {
            // they already done their turn, now it is just ours. Let the animation for extending the game play out before moving
            NullMove nullMove = new NullMove(RemotePlayer);
            BoardMechanic.Instance.StartCoroutine(nullMove.Apply(this));
        }
    }

    /// <summary>
    /// Declining the extension gives the game to the remote player.
    /// </summary>
    public void OnDeclineExtension()
    {
        if(!this.IsPendingExtension) {
            BLLogger.LogError("Declining extension for a game that isn't waiting for it");
            return;
        }
        pendingExtension = false;
        this.winLossStatus = RemotePlayer.UserId;
    }

    /// <summary>
    /// Sets the other slot as winner. A player who is in neither slot is flagged as resigned but
    /// leaves the status unchanged.
    /// </summary>
    public void resign(Player resigner) {
        resigner.DidResign = true;
        if(resigner == player1) {
            winLossStatus = player2.UserId;
        } else if(resigner == player2) {
            winLossStatus = player1.UserId;
        }

        if(resigner.HasUser) {
            resigner.User.Stats.RegisterGameResigned();
        }
    }
    
    /// <summary>
    /// True when any centre (CN) square holds a tile.
    /// </summary>
    public bool isCenterSquareCovered()
    {
        for (int r = 0; r < boardHeight; r++) 
        {
            for(int c = 0; c < boardWidth; c++) 
            {
                if(boardSquares[r,c] == SpecialBoardTileType.CN && playedTiles[r,c] != null)
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    public bool IsGridEmpty()
    {
        for (int r = 0; r < boardHeight; r++) 
        {
            for(int c = 0; c < boardWidth; c++) 
            {
                if(getPlayedTileAt(r, c) != null)
                {
                    return false;
                }
            }
        }

        return true;
    }
    /// <summary>
    /// Coordinates off the board return null, which lets the word scanners walk past an edge
    /// safely.
    /// </summary>
    public PlayedTile getPlayedTileAt(int r, int c)
    {
        if (r < 0 || r >= boardHeight) 
        {
            return null; // As if there were no tile there
        }
        if (c < 0 || c >= boardWidth) 
        {
            return null; // As if there were no tile there
        }
        return playedTiles[r,c];
    }

    /// <summary>
    /// Unlike getPlayedTileAt, this indexes the array directly, so r and c must be on the board.
    /// </summary>
    public SpecialBoardTileType GetBoardSquareAt(int r, int c) {
        return this.boardSquares[r,c];
    }
    
    public int WordMultiplerForCoordinates(int r, int c)
    {
        return SpecialBoardTileTypeToWordMultiplier(GetBoardSquareAt(r, c));
    }
    
    public int LetterMultiplierForCoordinates(int r, int c)
    {
        return SpecialBoardTileTypeToLetterMultiplier(GetBoardSquareAt(r, c));
    }

    /// <summary>
    /// Word bonuses give 2 to 5; every other type, letter bonuses, CN and MR included, gives 1.
    /// </summary>
    public static int SpecialBoardTileTypeToWordMultiplier(SpecialBoardTileType t)
    {
        switch(t)
        {
            case SpecialBoardTileType.DW:
                return 2;
            case SpecialBoardTileType.TW:
                return 3;
            case SpecialBoardTileType.x4W:
                return 4;
            case SpecialBoardTileType.x5W:
                return 5;
            default:
                return 1;
        }
    }
    
    public static int SpecialBoardTileTypeToLetterMultiplier(SpecialBoardTileType t)
    {
        switch(t)
        {
            case SpecialBoardTileType.DL:
                return 2;
            case SpecialBoardTileType.TL:
                return 3;
            case SpecialBoardTileType.x4L:
                return 4;
            case SpecialBoardTileType.x5L:
                return 5;
            default:
                return 1;
        }
    }

    /// <summary>
    /// The codes here must match StringToSpecialBoardTileType so that saved boards load back. None
    /// becomes an empty string, and a value not listed becomes null.
    /// </summary>
    public static string SpecialBoardTileTypeToString(SpecialBoardTileType t)
    {
        switch(t)
        {
            case SpecialBoardTileType.None:
                return string.Empty;
            case SpecialBoardTileType.CN:
                return "CN";
            case SpecialBoardTileType.DW:
                return "DW";
            case SpecialBoardTileType.DL:
                return "DL";
            case SpecialBoardTileType.TW:
                return "TW";
            case SpecialBoardTileType.TL:
                return "TL";
            case SpecialBoardTileType.x4W:
                return "4W";
            case SpecialBoardTileType.x4L:
                return "4L";
            case SpecialBoardTileType.x5W:
                return "5W";
            case SpecialBoardTileType.x5L:
                return "5L";
            case SpecialBoardTileType.MR:
                return "MR";
            default:
                return null;
        }
    }

    /// <summary>
    /// Any unlisted, empty or null string becomes None.
    /// </summary>
    public static SpecialBoardTileType StringToSpecialBoardTileType(string s)
    {
        switch(s)
        {
            case "CN":
                return SpecialBoardTileType.CN;
            case "DW":
                return SpecialBoardTileType.DW;
            case "DL":
                return SpecialBoardTileType.DL;
            case "TW":
                return SpecialBoardTileType.TW;
            case "TL":
                return SpecialBoardTileType.TL;
            case "4W":
                return SpecialBoardTileType.x4W;
            case "4L":
                return SpecialBoardTileType.x4L;
            case "5W":
                return SpecialBoardTileType.x5W;
            case "5L":
                return SpecialBoardTileType.x5L;
            case "MR":
                return SpecialBoardTileType.MR;
            default:
                return SpecialBoardTileType.None;
        }
    }
    
    public bool isLegalWord(string s)
    {
        return dictionaryWordCheck.IsValidWord(s);
    }
    
    public string[,] GetCurrentGrid()
    {
        string[,] currentGrid = new string[boardHeight, boardWidth];
        for (int r = 0; r < boardHeight; r++) 
        {
            for(int c = 0; c < boardWidth; c++) 
            {
                // Empty squares come back as an empty string; the array is a new copy on each
                // call.
                currentGrid[r,c] = (playedTiles[r,c] == null) ? string.Empty : playedTiles[r,c].getLetter();
            }
        }
        return currentGrid;
    }
    
    /// <summary>
    /// Adds up the points of every TileBoost bound to rack index i; boosts of other kinds are
    /// ignored.
    /// </summary>
    public int GetBoostPointsForIndex(int i)
    {
        int points = 0;
        foreach(Boost b in boosts) {
            if(b.GetTypeCode() == TileBoost.TypeCode) {
                TileBoost tb = b as TileBoost;
                if(i == tb.RackIndex) {
                    points += tb.Points;
                }
            }
        }
        return points;
    }

    /// <summary>
    /// Reads the letter already on the square, or null if it is empty, and scores it with the
    /// overload below.
    /// </summary>
    public int GetScoreGridAt(Champ champ, int row, int col) {
        string letter = null;
        if(playedTiles[row, col] != null) {
            letter = playedTiles[row, col].getLetter();
        }
        return GetScoreGridAt(champ, row, col, letter);
    }

    /// <summary>
    /// Scores a square from the letter's design value, adjusted by the passive power of
    /// CurrentPlayer's champ (the champ argument is not read), plus the points of any tile or
    /// square boost sitting there. An empty square scores only its boosts. A letter worth 3 with a
    /// 3-point square boost gives 6.
    /// </summary>
    public int GetScoreGridAt(Champ champ, int row, int col, string letter) {
        int score = 0;
        if(letter != null) {
            score = GameManager.Instance.designInformation.GetLetterScore(letter);

            PassivePower passivePower = CurrentPlayer.Champ.passivePower;

            if(passivePower != null) {
                score = passivePower.GetPointsForLetter(letter, score, false, SpecialBoardTileType.None);
            }
        }

        foreach(Boost b in boosts) {
            if(b.GetTypeCode() == TileBoost.TypeCode) {
                TileBoost tb = b as TileBoost;
                if(row == tb.Row && col == tb.Col) {
                    score += tb.Points;
                }
            }
            if(b.GetTypeCode() == SquareBoost.TypeCode) {
                SquareBoost sb = b as SquareBoost;
                if(row == sb.Row && col == sb.Col) {
                    score += sb.Points;
                }
            }
        }

        return score;
    }
    
    public int[,] GetScoreGrid(Champ champ)
    {
        int[,] currentGrid = new int[boardHeight, boardWidth];
        for (int r = 0; r < boardHeight; r++) 
        {
            for(int c = 0; c < boardWidth; c++) 
            {
                string letter = null;
                if(playedTiles[r,c] != null) { 
                    letter = playedTiles[r,c].getLetter();
                }
                currentGrid[r, c] = GetScoreGridAt(champ, r, c, letter);
            }
        }
        return currentGrid;
    }
    
    public SpecialBoardTileType[,] GetBonusTiles()
    {
        // Returns the live array, so changes made by callers change the board.
        return boardSquares;
    }
    
    /// <summary>
    /// Starting from (row, col), the range is widened left and right while the next square holds a
    /// tile; "?" stands for an empty or off-board square. With tiles in columns 3 to 6 and a start
    /// at column 5, the range becomes 3 to 6. The start square itself is not checked.
    /// </summary>
    public BoardWord getRowWordAt(int row, int col)
    {
        WordRange wordRange;
        wordRange.isRow = true;
        wordRange.rowCol = row;
        wordRange.min = col;
        wordRange.max = col;
        while (getLetterAtCoordinates(row, wordRange.min - 1) != "?")
        {
            wordRange.min--;
        }
        while (getLetterAtCoordinates(row, wordRange.max + 1) != "?")
        {
            wordRange.max++;
        }
        return new BoardWord(GetStringForRange(wordRange), wordRange.isRow, wordRange.rowCol, wordRange.min, wordRange.max, 0);
    }

    /// <summary>
    /// The column version of getRowWordAt, widening up and down from the start row.
    /// </summary>
    public BoardWord getColWordAt(int row, int col)
    {
        WordRange wordRange;
        wordRange.isRow = false;
        wordRange.rowCol = col;
        wordRange.min = row;
        wordRange.max = row;
        while (getLetterAtCoordinates(wordRange.min - 1, col) != "?")
        {
            wordRange.min--;
        }
        while (getLetterAtCoordinates(wordRange.max + 1, col) != "?")
        {
            wordRange.max++;
        }
        return new BoardWord(GetStringForRange(wordRange), wordRange.isRow, wordRange.rowCol, wordRange.min, wordRange.max, 0);
    }
    
    /// <summary>
    /// Reads along the row or column between min and max inclusive, and appends "?" for any empty
    /// square.
    /// </summary>
    public string GetStringForRange(WordRange wordRange)
    {
        StringBuilder wordBuilder = new StringBuilder();
        for (int i = wordRange.min; i <= wordRange.max; ++i)
        {
            if (wordRange.isRow)
            {
                wordBuilder.Append(getLetterAtCoordinates(wordRange.rowCol, i));
            }
            else
            {
                wordBuilder.Append(getLetterAtCoordinates(i, wordRange.rowCol));
            }
        }
        return wordBuilder.ToString();
    }

    string getLetterAtCoordinates(int row, int column)
    {
        PlayedTile tile = getPlayedTileAt(row, column);

        if(tile != null)
        {
            return tile.getLetter();
        }
        return "?";
    }

    public void UpdateLetterBagForLocalPlayer() {
        this.LetterBag.ApplyChampTileBagLetters(LocalPlayer.Champ);
    }
    
    /// <summary>
    /// Keeps, in log order, only the messages that the given player may see.
    /// </summary>
    public List<string> GetMovesListMessagesForPlayer(Player player)
    {
        List<string> filtered = new List<string>();
        int pnum = player.PlayerNumber;
        foreach(MovesLogMessage m in moveslogMessages) 
        {
             if(m.CanBeSeenBy(player)) 
             {
                 filtered.Add(m.Message);
             }
        }
        
        return filtered;
    }

    /// <summary>
    /// Walks the log backwards and returns the newest major message visible to the player, or an
    /// empty string when there is none.
    /// </summary>
    public string GetLastMajorMoveForPlayer(Player player) {
        // Iterate backwards through the log for the last message that is visible
        for(int i = moveslogMessages.Count - 1; i >= 0; --i) {
            MovesLogMessage m = moveslogMessages[i];
            if(m.IsMajor && m.CanBeSeenBy(player)) {
                return m.Message;
            }
        }
        return string.Empty;
    }
    
    public List<string> GetMovesForPlayer(Player player)
    {
        List<string> filtered = new List<string>();
        for(int i = 0; i < moveslogMessages.Count; ++i)
        {
            MovesLogMessage mlm = moveslogMessages[i];
            if(mlm.CanBeSeenBy(player))
            {
                filtered.Add(mlm.Message);
            }
        }
        
        return filtered;
    }

    /// <summary>
    /// Runs the end-of-game bookkeeping once per local player and returns false when it has already
    /// run. Campaign games award the level's victory reward on a win and report completion. Other
    /// games record stats and give the resign reward or the completion reward, except after a
    /// rejection.
    /// </summary>
    public bool RecordEndOfGameSeen()
    {
        if (LocalPlayer.IsEOGSeen)
        {
            return false;
        }

        LocalPlayer.IsEOGSeen = true;

        if (LocalPlayer.Champ == ChampManager.Instance.UnknownChamp)
        {
            AnalyticsManager.Instance.TrackJoinMatch(this, "Unknown");
        }

        if (gameStartMode == GameStartMode.Campaign)
        {
            bool wonGame = this.WinLossStatus == LocalPlayer.UserId;
            CampaignProgressManager progress = GameManager.Instance.userData.User.campaignProgress;

            if(progress.ActiveCampaign != null && progress.CampaignLevelBeingPlayed != null)
            {
                if (wonGame)
                {
                    AnalyticsManager.Instance.TrackSoloMapNodeWins(progress.ActiveCampaign, progress.CampaignLevelBeingPlayed, this);
                    ItemGroup rewards = progress.CampaignLevelBeingPlayed.victoryReward;
                    LocalPlayer.User.AddItemGroup(new AddItemContext(LocalPlayer.Champ), rewards, 1);
                }
                else
                {
                    AnalyticsManager.Instance.TrackSoloMapNodeFailed(progress.ActiveCampaign, progress.CampaignLevelBeingPlayed, this);
                }
            }
            progress.OnCompleteCampaignLevel(wonGame);
        }
        else 
        {
            AnalyticsManager.Instance.TrackCompleteMatch(this);
            if(LocalPlayer.HasUser && this.WinLossStatus != "Rejected")
            {
                LocalPlayer.User.Stats.RegisterGameCompleted(this.winLossStatus);
                if(LocalPlayer.DidResign)
                {   
                    if(GameManager.Instance.designInformation.configuredRewards.ContainsKey("ResignGame"))
                    {
                        ItemGroup group = GameManager.Instance.designInformation.configuredRewards["ResignGame"];
                        LocalPlayer.User.AddItemGroup(new AddItemContext(LocalPlayer.Champ), group, 1);
                        UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(group, 1);
                    }
                }
                else
                {
                    // Game Completion Rewards
                    if(GameManager.Instance.designInformation.configuredRewards.ContainsKey("CompleteGame"))
                    {
                        ItemGroup group = GameManager.Instance.designInformation.configuredRewards["CompleteGame"];
                        LocalPlayer.User.AddItemGroup(new AddItemContext(LocalPlayer.Champ), group, 1);
                        UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(group, 1);
                    }
                    ObjectiveEvents.RegisterCompleteGameEvent(this.winLossStatus == LocalPlayer.UserId, this.winLossStatus == RemotePlayer.UserId);
                }
            }
        }

        return true;
    }
    
    public void UpdateLocalPlayerUserName(string _userName)
    {
        // In pass-and-play both slots may count as local, in which case both are renamed.
        if(this.player1 != null && this.player1.IsLocalPlayer)
        {
            this.player1.Name = _userName;
        }
        
        if(this.player2 != null && this.player2.IsLocalPlayer)
        {
            this.player2.Name = _userName;
        }
    }

    public MatchMakingGame GetMatchMakingGame()
    {
        return new MatchMakingGame(this);
    }

    public long GetLastEndTurnMoveTime(Player player)
    {
        return turnLog.GetLastEndTurnMoveTime(player);
    }

    public void PickNewGameGuid()
    {
        this.gameGuid = System.Guid.NewGuid().ToString();
    }

    public int GetConsecutivePassMoves()
    {
        return turnLog.GetConsecutivePasses();
    }
   
    /// <summary>
    /// Sets the board and racks for the local player's current tutorial turn from the script. On
    /// later turns, once the board visuals exist, it clears every placed tile and its visual first.
    /// Racks come from scripted letter strings when given, and otherwise are filled from the bag.
    /// </summary>
    public void InitStateForTutorial()
    {
        int playerTurnNumber = LocalPlayerTurnNumber;

        // Load words to put on the board
        List<ChampTutorial.WordOnBoard> boardForTurn = tutorialSettings.BoardForTurn(playerTurnNumber);
        if (boardForTurn != null && boardForTurn.Count > 0)
        {
            if (playerTurnNumber > 1 && BoardMechanic.Instance.boardVisualCreation.isBoardInitialized)
            {
                // Clear out any tiles from the last turn
                for (int row = 0; row < boardHeight; row++)
                {
                    for (int col = 0; col < boardWidth; col++)
                    {
                        LetterTile letterTileRef = BoardMechanic.Instance.boardVisualCreation.GetBoardTile(row, col).letterTileRef;
                        if (letterTileRef != null)
                        {
                            letterTileRef.UnlinkWithBoardTile();
                            UnityEngine.Object.Destroy(letterTileRef.gameObject);
                        }

                        playedTiles[row, col] = null;
                    }
                }
            }

            // Render out the new layout for the board
            foreach (ChampTutorial.WordOnBoard word in boardForTurn)
            {
                string wordString = word.word;
                int startCol = word.startingCoord.col;
                int startRow = word.startingCoord.row;
                // Item1 steps the column and Item2 the row, so a horizontal word advances one
                // column per letter.
                Tuple<int, int> iterationAxis = word.isHorizontal ? new Tuple<int, int>(1, 0) : new Tuple<int, int>(0, 1);
                for (int i = 0; i < wordString.Length; ++i)
                {
                    // Double check we aren't going out of bounds
                    if (startRow >= boardHeight || startCol >= boardWidth)
                    {
                        break;
                    }

                    // Scripted words for the local player belong to slot 1 and all others to slot
                    // 2; any bonus under a placed letter is removed.
                    playedTiles[startRow, startCol] = new PlayedTile(word.localPlayer ? this.player1 : this.player2, wordString[i].ToString());
                    boardSquares[startRow, startCol] = SpecialBoardTileType.None;

                    startCol += iterationAxis.Item1;
                    startRow += iterationAxis.Item2;
                }
            }
        }

        string newRackString = tutorialSettings.PlayerRackForTurn(playerTurnNumber);
        if (!string.IsNullOrEmpty(newRackString))
        {
            Rack newRack = new Rack(player1);
            for (int i = 0; i < newRackString.Length; ++i)
            {
                // Letters past the rack's slot count are ignored.
                if (newRack.Letters.Count <= i)
                {
                    break;
                }

                // we need to remove these letters from the bag as we go because if we
                // have duplicate letters and we start back at the front of the bag, we would
                // assign this one again, causing us to have the same letter twice on our rack.
                this.letterBag.RemoveMatchingTiles(new List<string>() { newRackString[i].ToString() });

                newRack.ReplaceLetter(i, newRackString[i].ToString());
            }
            
            player1.ApplyRackRefill(newRack, letterBag);
        }
        else
        {
            // Refill the rack as per the rules
            Player.FillRack(this.letterBag, player1.Rack);
            player1.ApplyRackRefill(player1.Rack, letterBag);
        }

        newRackString =  tutorialSettings.AIRackForTurn(playerTurnNumber);
        if (!string.IsNullOrEmpty(newRackString))
        {
            Rack newRack = new Rack(player2);
            for (int i = 0; i < newRackString.Length; ++i)
            {
                if (newRack.Letters.Count <= i)
                {
                    break;
                }

                // we need to remove these letters from the bag as we go because if we
                // have duplicate letters and we start back at the front of the bag, we would
                // assign this one again, causing us to have the same letter twice on our rack.
                this.letterBag.RemoveMatchingTiles(new List<string>() { newRackString[i].ToString() });

                newRack.ReplaceLetter(i, newRackString[i].ToString());
            }

            player2.ApplyRackRefill(newRack, letterBag);
        }
        else
        {
            // Refill the rack as per the rules
            Player.FillRack(this.letterBag, player2.Rack);
            player2.ApplyRackRefill(player2.Rack, letterBag);
        }
    }

    /// <summary>
    /// Shared by every Game in the process; each constructor takes a value and increments it.
    /// </summary>
    public static int SerialNumberCounter = 0;
}
