/*
 * Holds the signed-in player's client-side state: the server login record, downloaded user
 * details, a map of game id to LocalGame, and remote user summaries, online status and friends.
 * Handlers subscribed in the constructor drive it. Login creates serverUser, and downloaded user
 * details start the game-summary download. Each summary, user-summary and online-status callback
 * then feeds OnReceivedDataForGamesList, which builds or refreshes the main page only once no
 * tracked request is in flight. Game-detail listeners are added in batches capped by
 * MaxInflightDetails and topped up as each first detail arrives. A lobby game is kept apart until
 * OnGameStarted moves it into currentGames.
 */
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;

using SimpleJSON;
using Firebase.Database;


public class UserData
{
	/// <summary>
	/// Set only in OnLoginSuccess; IsLoggedIn is simply a non-null test on this field.
	/// </summary>
	public ServerUserData serverUser;
	/// <summary>
	/// Replaced on each user-details download; OnUserDetailsChanged later applies remote JSON to
	/// the same object in place.
	/// </summary>
	public User userDetails;
	/// <summary>
	/// Set just before the summaries download starts and cleared only in OnGotUserGameSummaries;
	/// while true, OnReceivedDataForGamesList returns without touching the UI.
	/// </summary>
	public bool inFlightGameSummaryRequest = false;

	/// <summary>
	/// Keyed by user id; entries are created lazily by UpdateOnlineStatus and are not removed
	/// anywhere in this class.
	/// </summary>
	private Dictionary<string, UserOnlineStatusData> currentRemoteUserOnlineStatusData = new Dictionary<string, UserOnlineStatusData>();
	/// <summary>
	/// Keyed by game id; OnDownloadUserDetailsSuccess replaces it with an empty map before
	/// summaries are loaded.
	/// </summary>
	public Dictionary<string, LocalGame> currentGames = new Dictionary<string, LocalGame>();
    /// <summary>
    /// The game the player is inside: set by OnEnterGame and cleared by OnExitGame.
    /// </summary>
    private LocalGame currentLocalGame = null;
	/// <summary>
	/// Game built in the lobby before the server assigns it an id; summaries whose id matches it
	/// are not added to currentGames.
	/// </summary>
	private LocalGame currentLobbyGame = null;

	/// <summary>
	/// Filled by OnUserSummaryChanged; the summary handlers register listeners only for opponents
	/// whose id is not here yet.
	/// </summary>
	public Dictionary<string, UserSummary> currentRemoteUsers = new Dictionary<string, UserSummary>();
	public Dictionary<string, UserFriend> currentFriends = new Dictionary<string, UserFriend>();

	/// <summary>
	/// User ids whose summary listener is registered but whose first callback has not arrived; a
	/// non-empty set defers list building.
	/// </summary>
	public HashSet<string> inflightUserSummaryRequests = new HashSet<string>();
	/// <summary>
	/// User ids awaiting their first online-status callback; also defers list building while
	/// non-empty.
	/// </summary>
	public HashSet<string> inflightOnlineStatusRequests = new HashSet<string>();
	/// <summary>
	/// Game ids whose detail listener is registered but whose first detail has not arrived; its
	/// size caps how many new detail listeners RegisterForDetailsUpdates adds.
	/// </summary>
	public HashSet<string> inflightGameDetailsChangeRequests = new HashSet<string>();
	/// <summary>
	/// RemoveStaleFriends does nothing below this many friends.
	/// </summary>
	static int NUM_FRIENDS_BEFORE_PRUNING = 50;

	/// <summary>
	/// Holds both user ids (summary listeners) and game ids (detail listeners); a present key means
	/// a listener was already added, so registration happens once per key.
	/// </summary>
	public HashSet<string> registeredCallbacks = new HashSet<string>();
	HashSet<string> onlineStatusCallbacks = new HashSet<string>();
	HashSet<string> friendsRegisteredCallbacks = new HashSet<string>();

	/// <summary>
	/// Cap on detail listeners awaiting first data; for example, with 10 ids in
	/// inflightGameDetailsChangeRequests no more are registered until one arrives.
	/// </summary>
	int MaxInflightDetails = 10;

	/// <summary>
	/// Subscribes to the event manager, so GameManager.Instance and its eventManager must exist
	/// before construction; this class never unsubscribes.
	/// </summary>
	public UserData()
    {
        GameManager.Instance.eventManager.OnLoginScucess += OnLoginSuccess;
		GameManager.Instance.eventManager.OnDownloadUserDetailsSuccess += OnDownloadUserDetailsSuccess;
		GameManager.Instance.eventManager.OnDownloadUserGames += OnDownloadUserGames;
        GameManager.Instance.eventManager.OnLobbyPlayerChecked += OnLobbyPlayerChecked;
		GameManager.Instance.eventManager.OnGameStarted += OnGameStarted;
		GameManager.Instance.eventManager.OnExitGame += OnExitGame;
		GameManager.Instance.eventManager.OnEnterGame += OnEnterGame;
    }

	public User User
	{
		get
		{
			return userDetails;
		}
	}

    public WordsUser currentLobbyPlayer { get; private set; }

	public Game pendingGame
	{
		get
		{
			// Null when no lobby game is pending; otherwise the lobby game's detail, which has no
			// id until OnGameStarted.
			return currentLobbyGame == null ? null : currentLobbyGame.gameDetail;
		}
	}

	public Game currentPlayingGame
	{
		get
		{
			return currentLocalGame == null ? null : currentLocalGame.gameDetail;
		}
	}

	public LocalGame CurrentLocalGame
	{
		get
		{
			return currentLocalGame;
		}
	}

	public bool IsLoggedIn
	{
		get
		{
			return serverUser != null;
		}
	}

    /// <summary>
    /// serverUser must be assigned before the three calls below, because each returns early or
    /// skips its write when IsLoggedIn is false.
    /// </summary>
    void OnLoginSuccess(LoginSuccessResponseData _loginData)
	{
		if (_loginData.userId != null) 
		{
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("userId", _loginData.userId);
		}

		serverUser = new ServerUserData(_loginData.firebaseUser, _loginData.wordUser, _loginData.userId);
		UpdateFBID(); 
		UpdateProfileURL();
		TryUpdateToken();
		FBManager.Instance.TryAnnounceFBConnect();
	}

	/// <summary>
	/// Registers the push token only when both a token is known and the user is logged in, so it
	/// can be called again when either becomes available.
	/// </summary>
	public void TryUpdateToken()
	{
		if (!string.IsNullOrEmpty(GameManager.Instance.saveStateManager.FirebaseMessagingManager.firebaseToken) && IsLoggedIn)
		{
			GameManager.Instance.saveStateManager.registerToken(serverUser.UserId, GameManager.Instance.saveStateManager.FirebaseMessagingManager.firebaseToken);
		}
	}

	/// <summary>
	/// The id is the Facebook login key or empty, and a write happens only when it differs from the
	/// stored fbid; the local copy changes only in the success callback, so a failed write keeps
	/// the old value and a later call tries again.
	/// </summary>
	public void UpdateFBID()
    {
        if (!IsLoggedIn)
        {
            return;
        }

        string id = string.Empty;
        if (User.HasCredentialsOfType(LoginType.Facebook))
		{
            id = User.GetCredentialsOfType(LoginType.Facebook).loginKey;
        }

        if (id == serverUser.wordsUser.fbid) // don't update if both empty or both the same
        {
            return;
        }

        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.UpdateFBID(
            serverUser.UserId,
            id,
            () =>
            {
                serverUser.wordsUser.fbid = id;
            }
        );
    }

	/// <summary>
	/// The local userDetails copy is updated right away, even when the server already matches; the
	/// server write happens only when the URL or cache key differs, and the stored copy changes
	/// only on success.
	/// </summary>
	public void UpdateProfileURL()
	{
        if (!IsLoggedIn)
        {
            return;
        }

        if (!FBManager.Instance.HasProfileUrl)
        {
            return;
        }

        string profileURL = FBManager.Instance.ProfileUrl;
        string profileCacheKey = FBManager.Instance.ProfileCacheKey;
        if (userDetails != null)
        {
			userDetails.ProfileURL = profileURL;
			userDetails.ProfileCacheKey = profileCacheKey;
        }

        if (serverUser.wordsUser.profileURL == profileURL && serverUser.wordsUser.profileCacheKey == profileCacheKey)
        {
            return;
        }

        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.UpdateProfileURL(
            serverUser.UserId,
            profileURL,
            profileCacheKey,
            () => 
            { 
                serverUser.wordsUser.profileURL = profileURL;
                serverUser.wordsUser.profileCacheKey = profileCacheKey;
            }
        );
    }

	/// <summary>
	/// Writes the Facebook name only when logged in here and with Facebook, a name exists and it
	/// differs from the stored one; the local copy changes on success.
	/// </summary>
	public void UpdateFBName()
    {
        if (!IsLoggedIn)
        {
            return;
        }

        if (!FBManager.Instance.HasFbName)
        {
            return;
        }

        string fbName = FBManager.Instance.FbName;

        if (serverUser.wordsUser.fbName == fbName)
        {
            return;
        }

        if (!FBManager.Instance.IsLoggedIn())
        {
            return;
        }

        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.UpdateFBName(serverUser.UserId, fbName, () => { serverUser.wordsUser.fbName = fbName; });
    }

    void OnDownloadUserDetailsSuccess(JSONObject _userDetails)
    {
        userDetails = new User(_userDetails);
		AnalyticsManager.Instance.GotUserId(userDetails.UserId, userDetails.UserName);

		// Starting from an empty map means every downloaded summary is treated as new by
		// OnGotUserGameSummaries.
		currentGames = new Dictionary<string, LocalGame>();

		// Raised before the request so that status or summary callbacks finishing earlier cannot
		// build the games list from partial data.
		inFlightGameSummaryRequest = true;
		GameManager.Instance.saveStateManager.FirebaseDatabaseManager.DownloadUserGameSummaries(
			userDetails.UserId, OnGotUserGameSummaries, OnGotUserGameSummariesFailure
		);

		RegisterForUserDetailChangesCallback(userDetails.UserId);
		PostGotUserUpdate();
    }

    /// <summary>
    /// Runs after a fresh download and after each accepted remote change; friend listeners are
    /// added only for ids not yet in friendsRegisteredCallbacks, so repeating it adds none twice.
    /// </summary>
    private void PostGotUserUpdate()
    {
		SoundManager.Instance.UpdateSoundSettings();
		userDetails.Inventory.EnsureFreeItems();

		for (int i = 0; i < userDetails.friendList.Count; i++)
		{
			RegisterForFriendInfoChangesCallbacks(userDetails.friendList[i]);
		}

        UpdateProfileURL();
        userDetails.ObjectivesProgressManager.CollectFinishedRewards();

        UIManager.Instance.OnNewUserCreated();
    }

	/// <summary>
	/// Simulates each queued move whose timestamp is already past, telling the summary whether that
	/// move predates ServerTimeAtLaunch; the list is rebuilt only if at least one simulation
	/// reported a change.
	/// </summary>
	public void CheckForQueuedMove()
	{
		bool change = false;
		foreach(var pair in currentGames)
		{
			var gameSummary = pair.Value.gameSummary;
			if(gameSummary != null)
			{
				if(gameSummary.HasQueuedMove && gameSummary.QueuedMoveTimestamp < Epoch.CurrentMillsecond())
				{
					if(gameSummary.SimulateQueuedMove(gameSummary.QueuedMoveTimestamp < Epoch.ServerTimeAtLaunch))
					{
						change = true;
					}
				}
			}
		}

		if(change)
		{
			ForceUpdateGameList();
		}
	}

	/// <summary>
	/// Adds each summary not already known, keeping it only when its local player resolves and it
	/// is not the pending lobby game, and registers status and summary listeners for unknown
	/// opponents. It then tries to build the list, subscribes to newly added summaries, and raises
	/// GameSummariesReady.
	/// </summary>
	void OnGotUserGameSummaries(JSONObject gameSummariesObj)
	{
		inFlightGameSummaryRequest = false;
		foreach (KeyValuePair<string, JSONNode> pair in gameSummariesObj)
		{
			if (!currentGames.ContainsKey(pair.Key))
			{
				JSONObject gameSummaryJson = pair.Value as JSONObject;
                GameSummary gameSummary = new GameSummary(gameSummaryJson, serverUser.UserId);
                LocalGame localGame = new LocalGame(gameSummary);

                bool validGameSummary = gameSummary.LocalPlayer != null;
                // The lobby game is skipped here; OnGameStarted inserts it together with its full
                // detail.
                bool pendingLobbyGame = (pendingGame != null && pendingGame.GameId == gameSummary.GameId);

                if (validGameSummary && !pendingLobbyGame)
				{
					localGame.UpdateSkins();
                    currentGames[gameSummary.GameId] = localGame;
                }

				// Runs even for summaries dropped above; each new registration adds an in-flight
				// entry, so the list waits for those opponents' data.
				if (!currentRemoteUsers.ContainsKey(gameSummary.RemotePlayer.UserId))
				{
					RegisterForOnlineStatusCallbacks(gameSummary.RemotePlayer.UserId);
					RegisterForUserChangesCallbacks(gameSummary.RemotePlayer.UserId);
				}
			}
		}

        // Does nothing while listeners from the loop are pending; their callbacks call it again
        // once the last one arrives.
        OnReceivedDataForGamesList(false, false);

		GameManager.Instance.saveStateManager.RegisterToNewGame(serverUser.UserId, OnGameSummaryTrigger);

        if (GameManager.Instance.eventManager.GameSummariesReady != null)
        {
            GameManager.Instance.eventManager.GameSummariesReady.Invoke();
        }
    }

	/// <summary>
	/// inFlightGameSummaryRequest stays true here, so the games list is not built after this popup.
	/// </summary>
	void OnGotUserGameSummariesFailure(string error)
	{
		UIManager.Instance.OpenNoEscapePopup("ERROR", "Error Loading Game Summaries! Please restart the app and try again.", true);
	}

	/// <summary>
	/// Skips an update whose UserGuid is empty or already in the local GuidLog. For an OPT_ guid
	/// with a remote log, it finds the newest non-OPT remote guid and skips when the local log
	/// contains it but not as its last entry. Example: local [a,b] and remote log [a,OPT_y] give a,
	/// which is not last locally, so the update is ignored; remote log [a,b,OPT_x] gives b,
	/// matching the local last entry, so it applies.
	/// </summary>
	void OnUserDetailsChanged(JSONObject obj)
	{
		string guid = (string)obj["UserGuid"];

		if(string.IsNullOrEmpty(guid) || User.GuidLog.Contains(guid))
		{
			return;
		}

		if(guid.Contains("OPT_") && obj["GuidLog"] != null)
		{
			JSONArray guidLog = obj["GuidLog"].AsArray;
			List<string> remoteGuidLog = new List<string>();
			foreach(JSONNode remoteGuid in guidLog)
			{
				remoteGuidLog.Add((string)remoteGuid);
			}
			string lastNonOptRemoteGuid = null;
			for(int i = remoteGuidLog.Count - 1; i >= 0; i--)
			{
				if(!remoteGuidLog[i].Contains("OPT_"))
				{
					lastNonOptRemoteGuid = remoteGuidLog[i];
					break;
				}
			}
			if(lastNonOptRemoteGuid != null 
			   && User.GuidLog.Contains(lastNonOptRemoteGuid) 
			   && User.GuidLog.Last() != lastNonOptRemoteGuid)
			{
				return;
			}
		}

		User.ApplyJSON(obj);

		// Re-running the post-update steps registers listeners for any newly added friends before
		// the UI receives the user.
		PostGotUserUpdate();
		UIManager.Instance.GotNewUser(this.User);
	}

	/// <summary>
	/// Merges summaries first, then details, keyed by game id; unknown ids get a new LocalGame and
	/// a detail listener. A game present in both maps is created from its summary and then updated
	/// with its detail.
	/// </summary>
	void OnDownloadUserGames(JSONObject _userGames)
	{
		JSONObject userGamesSummaries = _userGames["GameSummary"].AsObject;
		JSONObject userGamesDetails = _userGames["GameDetail"].AsObject;

		foreach (var item in userGamesSummaries)
		{
			LocalGame localGame = GetLocalGame(item.Key);
			if (localGame != null)
			{
				localGame.UpdateGameSummary(serverUser.UserId, item.Value.AsObject);
			}
			else
			{
				localGame = new LocalGame(new GameSummary(item.Value.AsObject, serverUser.UserId));
				currentGames[item.Key] = localGame;
				RegisterForGameChangesCallbacks(item.Key);
			}
		}

		foreach (var item in userGamesDetails)
		{
			LocalGame localGame = GetLocalGame(item.Key);
			if (localGame != null)
			{
				localGame.UpdateGameDetail(item.Value.AsObject);
			}
			else
			{
				localGame = new LocalGame(new Game(item.Value.AsObject));
				currentGames[item.Key] = localGame;
				RegisterForGameChangesCallbacks(item.Key);
			}
		}
	}

	/// <summary>
	/// Builds the lobby game from the active campaign level or from the "Default" settings. For a
	/// bot opponent it decrements BLeft (skin-job bots) or ALeft (others), never below zero.
	/// </summary>
	void OnLobbyPlayerChecked(WordsUser _currentPlayerInLobby, GameStartMode gameStartMode)
	{
		currentLobbyPlayer = _currentPlayerInLobby;
        Game game = null;

        if(gameStartMode == GameStartMode.Campaign)
        {
            CampaignProgressManager campaignProgress = User.campaignProgress;
            game = new Game(_currentPlayerInLobby, campaignProgress.ActiveCampaign, campaignProgress.CampaignLevelBeingPlayed);
        }
        else
        {
            game = new Game(_currentPlayerInLobby, GameSettingsConfigManager.Instance.SettingsForId("Default"), gameStartMode);
        }
        
        currentLobbyGame = new LocalGame(game);

		if (game.RemotePlayer.IsAI)
		{
		    AIPlayer ai = game.RemotePlayer.AIPlayer;
		    BotPlayer bot = ai as BotPlayer;
		    if (bot != null)
		    {
		        if (bot.IsSkinJob && User.BLeft > 0)
		        {
		            User.BLeft--;
                }

		        if (!bot.IsSkinJob && User.ALeft > 0)
		        {
		            User.ALeft--;
                }
            }
		}
	}

	/// <summary>
	/// Requires a pending lobby game. It assigns the server id, merges the lobby summary into an
	/// existing or new entry, applies the lobby detail and skins, then raises OnEnterGame, which
	/// also reaches this class's handler and sets currentLocalGame.
	/// </summary>
	void OnGameStarted(string _gameId)
	{
		currentLobbyGame.SetGameId(_gameId);

		if (currentGames.ContainsKey(_gameId))
		{
			currentGames[_gameId].UpdateGameSummary(currentLobbyGame.gameDetail.LocalPlayer.UserId, currentLobbyGame.SummaryJSONObject);
		}
		else
		{
			GameSummary newGameSummary = new GameSummary(currentLobbyGame.SummaryJSONObject, currentLobbyGame.gameDetail.LocalPlayer.UserId);
			currentGames[_gameId] = new LocalGame(newGameSummary);
		}

		currentGames[_gameId].UpdateGameDetail(currentLobbyGame.gameDetail);
		currentGames[_gameId].UpdateSkins();

		GameManager.Instance.eventManager.OnEnterGame(currentGames[_gameId]);
		// Cleared only after OnEnterGame runs, so pendingGame still reports the lobby game to
		// every handler of that event.
		currentLobbyGame = null;
	}

	/// <summary>
	/// Records the game and opponent for crash reports, using "Pending" when there is no opponent
	/// id yet; tutorial games get no detail listener.
	/// </summary>
	void OnEnterGame(LocalGame _game)
	{
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("activeGame", _game.gameId);
    
        Player opponent = _game.gameDetail.RemotePlayer;
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("activeOpponent", (null == opponent || string.IsNullOrEmpty(opponent.UserId)) ? "Pending" : opponent.UserId);

        currentLocalGame = _game;

		if (!registeredCallbacks.Contains(_game.gameId) && !_game.gameDetail.IsTutorialGame)
		{
			RegisterForGameChangesCallbacks(_game.gameId);
		}
	}

	void OnExitGame(string _info)
	{
		currentLocalGame = null;
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("activeGame", null);
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("activeOpponent", null);
    }

	/// <summary>
	/// Expects gameId to already be in currentGames, since the looked-up game is used without a
	/// null check; detail is applied before summary, then skins.
	/// </summary>
	public void UpdateLocalGame(string gameId, string gameSummary, string gameDetail)
	{
		JSONObject gameSummaryJSON = JSONNode.Parse(gameSummary) as JSONObject;
		JSONObject gameDetailJSON = JSONNode.Parse(gameDetail) as JSONObject;
		LocalGame _game = GameManager.Instance.userData.GetLocalGame(gameId);
		_game.UpdateGameDetail(gameDetailJSON);
		_game.UpdateGameSummary(serverUser.UserId, gameSummaryJSON);
		_game.UpdateSkins();
	}

	/// <summary>
	/// Returns false as soon as any game's opponent has this id; true for an empty game map.
	/// </summary>
	public bool IsOpponentUnique(string oppId)
	{
        foreach (var pair in currentGames)
        {
			if (pair.Value.gameSummary.OtherPlayer.UserId == oppId)
            {
				return false;
            }
        }
		return true;
	}

	public LocalGame GetLocalGame(string _gameId)
	{
		if (currentGames.ContainsKey(_gameId))
		{
			return currentGames[_gameId];
		}

		return null;
	}

	/// <summary>
	/// The matchmaking placeholder id gets a generated summary; other ids return the cached summary
	/// or null if none has arrived yet.
	/// </summary>
	public UserSummary GetUserSummary(string userId)
	{
		if(userId == WordsUser.MatchMakingPlaceholderUserId)
		{
			return UserSummary.GetMatchmakingPlayerSummary();
		}
		if (currentRemoteUsers.ContainsKey(userId))
		{
			return currentRemoteUsers[userId];
		}
		return null;
	}

    public void UpdateSkins()
    {
        foreach(KeyValuePair<string, LocalGame> pair in currentGames)
        {
            pair.Value.UpdateSkins();
        }
    }

	/// <summary>
	/// Updates an existing game's detail or creates one from it, refreshing skins either way; it
	/// always returns the stored entry.
	/// </summary>
	public LocalGame GetLocalGame(string _gameId, JSONObject _gameDetail)
	{
		if (currentGames.ContainsKey(_gameId))
		{
			currentGames[_gameId].UpdateGameDetail(_gameDetail);
			currentGames[_gameId].UpdateSkins();
			return currentGames[_gameId];
		}

		currentGames.Add(_gameId, new LocalGame(new Game(_gameDetail)));
		currentGames[_gameId].UpdateSkins();
		return currentGames[_gameId];
	}

	/// <summary>
	/// A new entry is built from the detail and then merged with the summary, so both halves are
	/// set before skins are refreshed.
	/// </summary>
	public LocalGame GetLocalGame(string _gameId, JSONObject _gameDetail, JSONObject _gameSummary)
	{
		if (currentGames.ContainsKey(_gameId))
		{
			currentGames[_gameId].UpdateGameDetail(_gameDetail);
			currentGames[_gameId].UpdateGameSummary(serverUser.UserId, _gameSummary);
			currentGames[_gameId].UpdateSkins();
			return currentGames[_gameId];
		}

		currentGames.Add(_gameId, new LocalGame(new Game(_gameDetail)));
		currentGames[_gameId].UpdateGameSummary(serverUser.UserId, _gameSummary);
		currentGames[_gameId].UpdateSkins();
		return currentGames[_gameId];
	}

	public void SetPendingGameToNull()
	{
		currentLobbyGame = null;
	}

	public List<string> GetMatchesIdsWhereIsMyTurn()
	{
		return GetMatchesForDisplayState(MainPageListState.YourMove, false);
	}

	/// <summary>
	/// Example: ["g1","g2"] gives "[g1,g2,]", with a comma after every id.
	/// </summary>
	string debuPrint(List<string> foo)
	{
		string ret = "[";
		foreach(string id in foo){
			ret = ret + id + ",";
		}
		ret = ret + "]";
		return ret;
	}

	/// <summary>
	/// Passes reverse = true, so the order is the opposite of the your-move list.
	/// </summary>
	public List<string> GetMatchesIdsWhenIsNotMyTurn()
	{
        return GetMatchesForDisplayState(MainPageListState.TheirMove, true);
	}

	/// <summary>
	/// Keeps games whose summary is in the given state, sorts them with CompareTimestampsDesc,
	/// optionally reverses, then keeps the first limit ids; a negative limit keeps all. Example: 5
	/// matches with limit 2 return the first 2 after sorting and any reversal.
	/// </summary>
	public List<string> GetMatchesForDisplayState(MainPageListState state, bool reverse, int limit = -1)
	{
		List<GameSummary> matches = new List<GameSummary>();

		foreach (KeyValuePair<string, LocalGame> pair in currentGames)
		{
			if (pair.Value.gameSummary.MainPageListState == state)
			{
                matches.Add(pair.Value.gameSummary);
			}
        }

		matches.Sort(GameSummary.CompareTimestampsDesc);
		if(reverse)
		{
			matches.Reverse();
		}

		List<string> matchIds = new List<string>(); 
		foreach (GameSummary gs in matches)
		{
			if (limit < 0 || matchIds.Count < limit)
			{
                matchIds.Add(gs.GameId);
			}
		}

		return matchIds;
	}

	public List<string> GetMatchesIdsForSeeWhoWon()
	{
        return GetMatchesForDisplayState(MainPageListState.SeeWhoWon, false);
    }

	public List<string> GetMatchmakingIds()
	{
        return GetMatchesForDisplayState(MainPageListState.PendingSmartmatch, false);
    }

    /// <summary>
    /// For each game in the BlackHole state it removes the detail listener, records analytics,
    /// drops the game locally and asks the server to archive it, ignoring every result callback.
    /// </summary>
    public void ArchiveStaleMatches()
	{
		List<string> blackHoledIds = GetMatchesForDisplayState(MainPageListState.BlackHole, false);

		//for each game we need to archive, unregister for changes, tell firebase to bury it
		foreach(string gameId in blackHoledIds)
		{
			UnregisterForGameChangesCallbacks(gameId);
			// Must run before OnGameDeleted, because GetGameSummary returns null once the entry is
			// removed.
			AnalyticsManager.Instance.TrackArchiveMatch(GameManager.Instance.userData.GetGameSummary(gameId), true);
			OnGameDeleted(gameId);
			GameManager.Instance.saveStateManager.FirebaseDatabaseManager.ArchiveGame(gameId, () => { }, (fail) => { }, (error) => { });
		}
	}

	/// <summary>
	/// Lets each their-move game's summary decide whether to simulate the opponent resigning; games
	/// with no local entry or summary are skipped.
	/// </summary>
	public void ForceOpponentResignStaleMatches()
	{
		List<string> yourMoveGameIds = GetMatchesForDisplayState(MainPageListState.TheirMove, false);
		foreach(string gameId in yourMoveGameIds)
		{
			LocalGame localGame = GetLocalGame(gameId);
			GameSummary gameSummary = null;
			if(localGame != null)
			{
				gameSummary = localGame.gameSummary;
			}
			if(gameSummary != null)
			{
				gameSummary.TrySimulateAutoResignOpponent();
			}
		}
	}

    public List<string> GetMatchesIdsWhenGameIsOver()
	{
		// Reversed like the their-move list and capped at the designer-set maximum of completed
		// games.
		return GetMatchesForDisplayState(MainPageListState.EndedGames, true, GameManager.Instance.designInformation.maxCompletedGamesToShow);
	}

	public GameSummary GetGameSummary(string gameId)
	{
		if (currentGames.ContainsKey(gameId))
		{
			return currentGames[gameId].gameSummary;
		}

		return null;
	}

	public void UpdateUserDetails()
	{
		GameManager.Instance.saveStateManager.UpdateUser(User, OnUpdateUserDetailsSuccess);
	}

	void OnUpdateUserDetailsSuccess()
	{
	}

	/// <summary>
	/// A new key follows the same rules as the bulk summary load and refreshes the list at once
	/// when the opponent is already known. An existing key compares display state and seconds since
	/// the last move before and after the merge and refreshes only if either changed. Example:
	/// YourMove becoming TheirMove refreshes, and so does the same state with elapsed going from 30
	/// to 0.
	/// </summary>
	void OnGameSummaryTrigger(object _sender, ChildChangedEventArgs _args)
	{
		if(!currentGames.ContainsKey(_args.Snapshot.Key))
		{
			JSONObject gameSummaryJson = JSONNode.Parse(_args.Snapshot.GetRawJsonValue()) as JSONObject;
			GameSummary gameSummary = new GameSummary(gameSummaryJson, serverUser.UserId);
			LocalGame localGame = new LocalGame(gameSummary);

			bool validGameSummary = gameSummary.LocalPlayer != null;
			bool pendingLobbyGame = (pendingGame != null && pendingGame.GameId == gameSummary.GameId);
			if (validGameSummary && !pendingLobbyGame)
			{
				localGame.UpdateSkins();
				currentGames[gameSummary.GameId] = localGame;
			}

			if (!currentRemoteUsers.ContainsKey(gameSummary.RemotePlayer.UserId))
			{
				RegisterForOnlineStatusCallbacks(gameSummary.RemotePlayer.UserId);
				RegisterForUserChangesCallbacks(gameSummary.RemotePlayer.UserId);
				// we'll get the callback refresh after we get data back on the new remote user
			}
			else
			{
				OnReceivedDataForGamesList(false, false);
			}
		}
		else
		{
			LocalGame localGame = GetLocalGame(_args.Snapshot.Key);
			// Error is the fallback when there was no prior summary, so any computed state counts
			// as a change.
			MainPageListState oldDisplayState = MainPageListState.Error;
			long oldTimeElapsed = 0;
			if(localGame.gameSummary != null)
			{
				oldDisplayState = localGame.gameSummary.ComputeMainPageListState();
				oldTimeElapsed = localGame.gameSummary.GetSecondsSinceLastMove();
			}

			localGame.UpdateGameSummary(serverUser.UserId, JSONNode.Parse(_args.Snapshot.GetRawJsonValue()) as JSONObject);
			localGame.gameSummary.TrySimulateAutoResignOpponent();
			localGame.UpdateSkins();
			// Both registrations return without effect when the opponent is already registered.
			RegisterForUserChangesCallbacks(localGame.gameSummary.RemotePlayer.UserId);
			RegisterForOnlineStatusCallbacks(localGame.gameSummary.RemotePlayer.UserId);

			MainPageListState newDisplayState = localGame.gameSummary.ComputeMainPageListState();
			long newTimeElapsed = localGame.gameSummary.GetSecondsSinceLastMove();
			if(oldDisplayState != newDisplayState || oldTimeElapsed != newTimeElapsed)
			{
				OnReceivedDataForGamesList(false, false);
			}
		}
	}

	/// <summary>
	/// AI opponents, which AIPlayerManager resolves, and users already registered are skipped; a
	/// new registration is in flight until its first callback.
	/// </summary>
	public void RegisterForOnlineStatusCallbacks(string userId)
	{
		AIPlayer aiPlayer = AIPlayerManager.Instance.GetAIPlayerForUserId(userId);
		if (aiPlayer == null && !onlineStatusCallbacks.Contains(userId))
		{
			GameManager.Instance.saveStateManager.RegisterToOnlineStatusChanged(userId, (object _sender, ValueChangedEventArgs _args) => { OnOnlineStatusChanged(userId, _sender, _args); });
			onlineStatusCallbacks.Add(userId);
			inflightOnlineStatusRequests.Add(userId);
		}
	}

	/// <summary>
	/// Clears the in-flight entry whether or not an error came back, so a failing listener still
	/// unblocks list building. The list call is flagged as a status change, which gives a quiet
	/// in-place update once the list exists.
	/// </summary>
	void OnOnlineStatusChanged(string userId, object _sender, ValueChangedEventArgs _args)
	{
		if(_args.DatabaseError != null)
		{
			BLLogger.LogError (_args.DatabaseError.Message);
		}

		inflightOnlineStatusRequests.Remove(userId);// remove this regardless of success or failure

		if(_args != null && _args.Snapshot != null)
		{
			UserOnlineStatusData onlineStatusData = new UserOnlineStatusData(_args.Snapshot.GetRawJsonValue());
			UpdateOnlineStatus(userId, onlineStatusData);
		}
		
		OnReceivedDataForGamesList(false, true);
	}

	/// <summary>
	/// Also pushes the status into the friend entry when the user is a friend; the return value
	/// comes from UpdateOnlineStatus.
	/// </summary>
	public bool ForceUpdateOnlineStatus(string userId, UserOnlineStatusData newStatus)
	{
		if(currentFriends.ContainsKey(userId))
		{
			currentFriends[userId].ForceUpdateOnlineStatus(newStatus);
		}
		return UpdateOnlineStatus(userId, newStatus);
	}

	private void ForceUpdateGameList()
	{
		OnReceivedDataForGamesList(false, false);
	}

	// return whether anything real changed
	bool UpdateOnlineStatus(string userId, UserOnlineStatusData newStatus)
	{
		// Returns !((existedBefore && isOnlineBefore) == isOnlineAfter): for a first sighting it
		// returns isOnlineAfter, and for a known user it returns true only when online changed.
		// Example: known offline to online gives true; known offline to offline gives false.
		bool existedBefore = true;
		if(!currentRemoteUserOnlineStatusData.ContainsKey(userId))
		{
			existedBefore = false;
			// The placeholder gives the merge below a target; for a new user its IsOnline value is
			// ignored by both the friend check and the return, since existedBefore is false.
			currentRemoteUserOnlineStatusData.Add(userId, new UserOnlineStatusData(string.Empty));
		}
		UserOnlineStatusData existingData = currentRemoteUserOnlineStatusData[userId];
		bool isOnlineBefore = existingData.IsOnline;

		existingData.UpdateFromUserOnlineStatusData(newStatus);

		// handle new user online
		bool isOnlineAfter = existingData.IsOnline;
		// The chat is told only when a friend seen before goes from offline to online; a first
		// sighting never triggers it.
		if(existedBefore && isOnlineAfter && !isOnlineBefore && currentFriends.ContainsKey(userId))
		{
			User.ChatManager.OnNewUserOnline(currentFriends[userId]);
		}

		// Both UI refreshes run on every call, whether or not anything changed.
		UIManager.Instance.DoIfActive<InGamePage>((page) => { page.UpdateWatchingStatusUI(); });
		UIManager.Instance.DoIfActive<FriendsPage>((page) => { page.UpdateOnlineStatus(userId, existingData.IsOnline); });

		return !((existedBefore && isOnlineBefore) == isOnlineAfter);
	}

	/// <summary>
	/// Registers once per user id, and the id stays in flight until its first summary callback.
	/// </summary>
	public void RegisterForUserChangesCallbacks(string userId)
	{
		if (!registeredCallbacks.Contains(userId))
		{
			registeredCallbacks.Add(userId);
			inflightUserSummaryRequests.Add(userId);
			GameManager.Instance.saveStateManager.RegisterToUserSummaryChanged(userId, (object _sender, ValueChangedEventArgs _args) => { OnUserSummaryChanged(userId, _sender, _args); });
		}
	}

	/// <summary>
	/// Stores the summary under the snapshot key; a missing value keeps any earlier entry. The
	/// in-flight entry is cleared either way, and the list call is flagged as a user-summary
	/// change.
	/// </summary>
	void OnUserSummaryChanged(string userId, object _sender, ValueChangedEventArgs _args)
	{
		if (_args.DatabaseError != null)
		{
			BLLogger.LogError(_args.DatabaseError.Message);
		}

		if (_args.Snapshot != null && _args.Snapshot.Value != null)
		{
			JSONObject userDetailJson = JSONNode.Parse(_args.Snapshot.GetRawJsonValue()) as JSONObject;
			UserSummary userData = new UserSummary(_args.Snapshot.Key, userDetailJson);
			currentRemoteUsers[_args.Snapshot.Key] = userData;
		}
		else
		{
			// error or account was deleted
		}

		inflightUserSummaryRequests.Remove(userId);// remove this regardless of success
		OnReceivedDataForGamesList(true, false);
	}

	public void UnregisterForGameChangesCallbacks(string gameId)
	{
		if (registeredCallbacks.Contains(gameId))
		{
			GameManager.Instance.saveStateManager.FirebaseDatabaseManager.UnregisterGameChanges(serverUser.UserId, gameId, OnGameDetailChanged);
			registeredCallbacks.Remove(gameId);
		}
	}

	/// <summary>
	/// Set the first time the full list is built and never reset in this class.
	/// </summary>
	public bool InitialListIsCreated { get; private set; }

    /// <summary>
    /// Returns while any tracked request is pending. Afterwards, a user-summary or status change on
    /// an existing list updates the MainPage in place; every other call, including summary triggers
    /// passing (false, false), recreates all game entries. It then tops up detail listeners.
    /// </summary>
    public void OnReceivedDataForGamesList(
		bool isUserSummaryChange, 
		bool isOnlineStatusChange)
	{
		if (inFlightGameSummaryRequest ||
		   inflightUserSummaryRequests.Count > 0 ||
		   inflightOnlineStatusRequests.Count > 0)
		{
			return;
		}

		if (InitialListIsCreated && (isUserSummaryChange || isOnlineStatusChange)) // if this is NOT the first call for the lists, we can do a "quiet" update to update the current object
		{
			UIManager.Instance.DoIfActive<MainPage>((page) => { UIManager.CloseSpinner(); page.UpdateGamesInPlace(); });
		}
		else // this is the first formation of the lists, we need to create all the game ui objects
		{
			InitialListIsCreated = true;

			// Raised each time this branch runs, not only on the first build.
			if (GameManager.Instance.eventManager.OnInitialGamesListReadyLoadStep != null)
			{
				GameManager.Instance.eventManager.OnInitialGamesListReadyLoadStep();
			}

			UIManager.Instance.DoIfActive<MainPage>((page) => { UIManager.CloseSpinner(); page.CreateGames(); });
		}

		RegisterForDetailsUpdates();
	}

	/// <summary>
	/// Registers detail listeners for see-who-won games, then your-move games, until the in-flight
	/// count reaches MaxInflightDetails; games already registered do not count. Example: 8 in
	/// flight and 5 unregistered candidates gives 2 new registrations.
	/// </summary>
	public void RegisterForDetailsUpdates()
	{
		// do we need to register/reregister for a details update?
		int inflightCount = inflightGameDetailsChangeRequests.Count;
		if (inflightCount >= MaxInflightDetails)
		{
			return;
		}

		// register in our order
		List<string> gameIdsForSeeWhoWon = GetMatchesIdsForSeeWhoWon();
		List<string> gameIdsForWhereIsMyTurn = GetMatchesIdsWhereIsMyTurn();

		List<string> gameIdsInOrder = new List<string>();
		gameIdsInOrder.AddRange(gameIdsForSeeWhoWon);
		gameIdsInOrder.AddRange(gameIdsForWhereIsMyTurn);

		foreach(string gameId in gameIdsInOrder)
		{
			if(inflightCount >= MaxInflightDetails)
			{
				return;
			}

			if(RegisterForGameChangesCallbacks(gameId))
			{
				inflightCount++;
			}
		}
	}

	/// <summary>
	/// Returns true only for a new registration, which also takes an in-flight slot until the first
	/// detail arrives.
	/// </summary>
	public bool RegisterForGameChangesCallbacks(string gameId)
	{
		if (!registeredCallbacks.Contains(gameId))
		{
			GameManager.Instance.saveStateManager.RegisterToGameDetailChanged(serverUser.UserId, gameId, OnGameDetailChanged);
			registeredCallbacks.Add(gameId);
			inflightGameDetailsChangeRequests.Add(gameId);
			return true;
		}
		return false;
	}

    /// <summary>
    /// Unlike the other register methods, it keeps no record of registered ids, so each call adds
    /// another listener.
    /// </summary>
    public void RegisterForUserDetailChangesCallback(string _userId)
    {
        GameManager.Instance.saveStateManager.RegisterToUserDetailChanged(_userId, (object _sender, ValueChangedEventArgs _args) =>
        {
            if(_args.DatabaseError != null)
            {
                BLLogger.LogError(_args.DatabaseError.Message);
            }

            if (_args.Snapshot != null)
            {
                string rawJson = _args.Snapshot.GetRawJsonValue();
                // An empty payload is ignored, so the local user is left as it was.
                if (!string.IsNullOrEmpty(rawJson))
                {
                    JSONObject userDetailJson = JSONNode.Parse(rawJson) as JSONObject;
                    OnUserDetailsChanged(userDetailJson);
                }
            }
        });
    }

	/// <summary>
	/// Registers once per friend id, tracked in friendsRegisteredCallbacks.
	/// </summary>
	public void RegisterForFriendInfoChangesCallbacks(string _userId)
	{
		if (!friendsRegisteredCallbacks.Contains(_userId))
		{
			GameManager.Instance.saveStateManager.RegisterToFriendInfoChanged(_userId, (object _sender, ValueChangedEventArgs _args) =>
			{
				OnFriendInfoChangedCallback(_userId, _sender, _args);
			});
			friendsRegisteredCallbacks.Add(_userId);
		}
	}

	/// <summary>
	/// Replaces the friend entry wholesale from the payload; an empty payload leaves the existing
	/// entry in place.
	/// </summary>
	void OnFriendInfoChangedCallback(string friendId, object _sender, ValueChangedEventArgs _args)
	{
		if (_args.DatabaseError != null)
		{
			BLLogger.LogError(_args.DatabaseError.Message);
		}
		if (_args.Snapshot != null)
		{
			string rawJson = _args.Snapshot.GetRawJsonValue();
			if (!string.IsNullOrEmpty(rawJson))
			{
				currentFriends[friendId] = new UserFriend(friendId, JSONNode.Parse(rawJson) as JSONObject);

				UIManager.Instance.DoIfActive<FriendsPage>((page) => 
				{
					page.RefreshFriendUI(currentFriends[friendId]);
				});
			}
		}
	}

	/// <summary>
	/// Parses the detail and looks the game up by the id inside it, ignoring unknown games. The
	/// in-game page refreshes only for a real change to the game being played. The first detail
	/// frees an in-flight slot for more registrations. Exceptions are logged, and the crash-report
	/// tag is cleared in finally on every path.
	/// </summary>
	void OnGameDetailChanged(object _sender, ValueChangedEventArgs _args)
	{
        try
        {
            if (_args.DatabaseError != null)
            {
                BLLogger.LogError(_args.DatabaseError.Message);
            }

            if (_args.Snapshot == null)
            {
                BLLogger.LogError("GameDetailChanged called back with no snapshot");
                return;
            }

            string rawJson = _args.Snapshot.GetRawJsonValue();
            if (rawJson == null)
            {
                BLLogger.LogError("GameDetailChanged called back with null json");
                return;
            }

            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("gameChangedId", _args.Snapshot.Key);
            Game game = new Game(JSONNode.Parse(rawJson) as JSONObject);

            LocalGame localGame = GetLocalGame(game.GameId);
            if (localGame != null)
            {
                bool madeChanges = localGame.UpdateGameDetail(game);

                // if we're in this game, then we have to refresh the main ui too
                Game currentGame = GameManager.Instance.userData.currentPlayingGame;
                if (madeChanges && currentGame != null && currentGame.GameId == game.GameId)
                {
                    UIManager.Instance.DoIfActive<InGamePage>((page) => { page.RefreshUI(); });
                }

                UIManager.Instance.DoIfActive<MainPage>((page) => { page.RefreshDetailsIndicators(localGame.gameId); });

                // remove from detail list
                if (inflightGameDetailsChangeRequests.Contains(game.GameId))
                {
                    // Only the first detail for a game frees a slot; later updates find the id
                    // gone and skip the top-up.
                    inflightGameDetailsChangeRequests.Remove(game.GameId);
                    RegisterForDetailsUpdates(); // have more space available, so let's get more!
                }

                localGame.UpdateSkins();
            }
        }
        catch (Exception e)
        {
            BLLogger.LogError("Exception occurred processing OnGameDetailChanged");
            BLLogger.LogException(e);
        }
        finally
        {
            UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("gameChangedId", null);
        }
	}

    /// <summary>
    /// Removes the local entry only; listeners and server data are untouched.
    /// </summary>
    public void OnGameDeleted(string gameId)
    {
        currentGames.Remove(gameId);
    }

    /// <summary>
    /// True if any game with a summary is against this player and not over.
    /// </summary>
    public bool HasPendingMatchedAgainst(string playerId)
	{
		foreach (KeyValuePair<string, LocalGame> pair in currentGames)
		{
			GameSummary gameSummary = pair.Value.gameSummary;
			if (gameSummary != null && gameSummary.RemotePlayer.UserId == playerId && !gameSummary.IsGameOver)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Assumes a logged-in user; the new name is pushed into every stored game, whatever list it
	/// appears in.
	/// </summary>
	public void UpdateUserName(string _userName, string _displayName)
    {
        serverUser.UserName = _userName;
        serverUser.DisplayName = _displayName;

        // We Have to Update All Game Detail even hidden
        foreach (KeyValuePair<string, LocalGame> pair in currentGames)
        {
            pair.Value.UpdateLocalPlayerUserName(_userName);
        }
    }

	public List<UserFriend> GetAllFriends()
	{
        return new List<UserFriend>(currentFriends.Values);
	}

	/// <summary>
	/// With at least 50 friends it removes non-Facebook friends offline for three weeks or more,
	/// from both the map and the user record, in dictionary order. Example: 53 friends allow up to
	/// 3 removals; with exactly 50 the limit check runs after adding, so one removal happens if any
	/// friend qualifies.
	/// </summary>
	public void RemoveStaleFriends()
	{
		if (currentFriends.Count < NUM_FRIENDS_BEFORE_PRUNING)
		{
			return;
		}
		int numToPrune = currentFriends.Count - NUM_FRIENDS_BEFORE_PRUNING;
		List<string> prunedIds = new List<string>();
		foreach (KeyValuePair<string, UserFriend> pair in currentFriends)
		{
			if (userDetails.IsFbFriend(pair.Key))
			{
				continue;
			}

			if (pair.Value.TimeSinceOnline() >= SimpleTime.MillisecondsPerWeek*3)
			{
				prunedIds.Add(pair.Key);
				if (prunedIds.Count >= numToPrune)
				{
					break;
				}
			}
		}

		foreach(string prunedId in prunedIds)
		{
			currentFriends.Remove(prunedId);
			userDetails.RemoveFriend(prunedId);
		}
	}

	/// <summary>
	/// Uses the friend's own onlineStatus flag, not currentRemoteUserOnlineStatusData.
	/// </summary>
	public List<UserFriend> GetOnlineFriends()
	{
		List<UserFriend> online = new List<UserFriend>();
		foreach (KeyValuePair<string, UserFriend> pair in currentFriends)
		{
			if (pair.Value.onlineStatus)
			{
				online.Add(pair.Value);
			}
		}
		return online;
	}

	/// <summary>
	/// Only friend names are lowercased, so the query matches regardless of case only when passed
	/// in lowercase. Example: "ann" matches "Ann", but "Ann" does not.
	/// </summary>
	public List<UserFriend> GetFriendsByName(string _userName)
	{
        List<UserFriend> userSummaryList = new List<UserFriend>();
		foreach (KeyValuePair<string, UserFriend> pair in currentFriends)
        {
            if (pair.Value.userName.ToLower().Contains(_userName))
            {
                userSummaryList.Add(pair.Value);
            }
        }
        return userSummaryList;
    }

    /// <summary>
    /// When the game already has an id, that game must be in currentGames, because its entry
    /// records the new guid without a null check.
    /// </summary>
    public void PickNewGameGuid(Game game)
	{
		game.PickNewGameGuid();
		if(game.GameId != null)
		{
			GetLocalGame(game.GameId).RecordGameGuid();
		}
    }

	public void PickNewUserGuid(User user)
	{
		user.PickNewUserGuid();
    }

	/// <summary>
	/// Requires currentLocalGame to be set. It looks for another game first among see-who-won
	/// games, then among your-move games.
	/// </summary>
	public bool HasNextGame()
	{
		List<string> gameIdsForSeeWhoWon = GetMatchesIdsForSeeWhoWon();
		gameIdsForSeeWhoWon.Remove(currentLocalGame.gameId);
		if(gameIdsForSeeWhoWon.Count > 0)
		{
			return true;
		}

		gameIdsForSeeWhoWon = GetMatchesIdsWhereIsMyTurn();
		gameIdsForSeeWhoWon.Remove(currentLocalGame.gameId);
		return gameIdsForSeeWhoWon.Count > 0;
	}

	/// <summary>
	/// Same priority as HasNextGame, taking the first id in list order; it returns the current game
	/// when no other exists.
	/// </summary>
	public LocalGame GetNextGame()
	{
		List<string> gameIdsForSeeWhoWon = GetMatchesIdsForSeeWhoWon();
		gameIdsForSeeWhoWon.Remove(currentLocalGame.gameId);
		if(gameIdsForSeeWhoWon.Count == 0)
		{
			gameIdsForSeeWhoWon = GetMatchesIdsWhereIsMyTurn();
			gameIdsForSeeWhoWon.Remove(currentLocalGame.gameId);
		}

		if(gameIdsForSeeWhoWon.Count > 0)
		{
			return GetLocalGame(gameIdsForSeeWhoWon[0]);
		}

		return CurrentLocalGame;
	}

	/// <summary>
	/// The detail test runs only when the summary test fails, so games without a summary are
	/// matched by their detail.
	/// </summary>
	public List<LocalGame> GetActiveGamesAgainst(string otherUserId)
	{
		List<LocalGame> pendingGames = new List<LocalGame>();
		foreach (KeyValuePair<string, LocalGame> pair in currentGames)
		{
			LocalGame localGame = pair.Value;
			if(localGame.gameSummary != null 
				&& localGame.gameSummary.RemotePlayer.UserId == otherUserId
				&& !localGame.gameSummary.IsGameOver)
			{
				pendingGames.Add(localGame);
			}
			else if(localGame.gameDetail != null 
				&& localGame.gameDetail.RemotePlayer.UserId == otherUserId
				&& !localGame.gameDetail.IsGameOver)
			{
				pendingGames.Add(localGame);
			}
		}
		return pendingGames;
	}

	public bool HasActiveGameAgainst(string otherUserId)
	{
		foreach (KeyValuePair<string, LocalGame> pair in currentGames)
		{
			LocalGame localGame = pair.Value;
			if(localGame.gameSummary != null 
				&& localGame.gameSummary.RemotePlayer.UserId == otherUserId
				&& !localGame.gameSummary.IsGameOver)
			{
				return true;
			}
			else if(localGame.gameDetail != null 
				&& localGame.gameDetail.RemotePlayer.UserId == otherUserId
				&& !localGame.gameDetail.IsGameOver)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Opponent names are lowercased but the argument is compared as given, so callers pass a
	/// lowercase name.
	/// </summary>
	public bool HasActiveGameAgainstUserName(string otherUserName)
	{
		foreach (KeyValuePair<string, LocalGame> pair in currentGames)
		{
			LocalGame localGame = pair.Value;
			if(localGame.gameSummary != null 
				&& localGame.gameSummary.RemotePlayer.Name.ToLower() == otherUserName
				&& !localGame.gameSummary.IsGameOver)
			{
				return true;
			}
			else if(localGame.gameDetail != null 
				&& localGame.gameDetail.RemotePlayer.Name.ToLower() == otherUserName
				&& !localGame.gameDetail.IsGameOver)
			{
				return true;
			}
		}
		return false;
	}

    public bool IsRemoteUserOnline(Game game)
    {
        if(game == null)
        {
            return false;
        }
        return IsUserOnline(game.RemotePlayer.UserId);
    }

    /// <summary>
    /// Users with no status received yet count as offline.
    /// </summary>
    public bool IsUserOnline(string userId)
    {
        if(currentRemoteUserOnlineStatusData.ContainsKey(userId))
        {
            return currentRemoteUserOnlineStatusData[userId].IsOnline;
        }
        return false;
    }

   public bool IsRemoteUserWatchingGame(Game game)
    {
        if(game == null)
        {
            return false;
        }
        return IsUserWatchingGame(game.RemotePlayer.UserId, game.GameId);
    }

    /// <summary>
    /// True only when the user's last status names this game id as the one being watched.
    /// </summary>
    public bool IsUserWatchingGame(string userId, string gameId)
    {
        if(currentRemoteUserOnlineStatusData.ContainsKey(userId))
        {
            return currentRemoteUserOnlineStatusData[userId].WatchingGameId == gameId;
        }
        return false;
    }

	/// <summary>
	/// Keeps bots whose skin-job flag matches and with no active game against the player, then
	/// picks one uniformly, since Random.Range with integers excludes the upper bound; null when
	/// none remain.
	/// </summary>
	public BotPlayer GetRandomBotOpponent(bool skinJob)
	{
		List<BotPlayer> allBots = AIPlayerManager.Instance.AllBots;
        List<BotPlayer> availableBots = new List<BotPlayer>();
		foreach(BotPlayer bot in allBots)
		{
			if(skinJob != bot.IsSkinJob)
			{
				continue;
			}
			if(!HasActiveGameAgainst(bot.UserId))
			{
				availableBots.Add(bot);
			}
		}
		if(availableBots.Count > 0)
		{
			return availableBots[UnityEngine.Random.Range(0, availableBots.Count)];
		}
		return null;
	}
}
