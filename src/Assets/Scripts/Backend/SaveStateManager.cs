/*
 * Connects the game to Firebase and routes its data requests. InitFirebase builds the Firebase
 * manager once and downloads the server list, which picks the database server. Most methods
 * forward straight to the database manager or to FirebaseFunctionsManager. Game and user writes go
 * through a first-in, first-out queue that has at most one request in flight: each write method
 * reads its JSON, enqueues a closure and pumps the queue, and each success dequeues the request
 * and sends the next. Matchmaking either starts a game against a bot or picks a game from the
 * downloaded queue. Moves are applied in coroutines and then saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Firebase.Database;
using SimpleJSON;
using UnityEngine;

public class SaveStateManager : MonoBehaviour
{

    /// <summary>
    /// Built anew on each successful server download and null until then, so currentServerName and
    /// selectNextServer depend on that download having finished.
    /// </summary>
    public List<ServerInformation> serverInformation;

    /// <summary>
    /// Index into serverInformation; it starts at 0 and selectNextServer wraps it back to 0.
    /// </summary>
    int selectedServer;

    private FirebaseManager firebase;

    /// <summary>
    /// These accessors return null before InitFirebase instead of throwing; the other methods
    /// dereference firebase directly and need InitFirebase to have run.
    /// </summary>
    public FirebaseAuthManager FirebaseAuthManager
    {
        get
        {
            return firebase == null ? null : firebase.authManager;
        }
    }

    public FirebaseMessagingManager FirebaseMessagingManager
    {
        get
        {
            return firebase == null ? null : firebase.messagingManager;
        }
    }

    public FirebaseDatabaseManager FirebaseDatabaseManager
    {
        get
        {
            return firebase == null ? null : firebase.dbManager;
        }
    }


    /// <summary>
    /// Only the first call creates and initialises the manager and downloads the server list; later
    /// calls do nothing.
    /// </summary>
    public void InitFirebase()
    {
        if (firebase == null)
        {
            firebase = new FirebaseManager();
            firebase.Init();

            DownloadServerInformation();
        }
    }

    /// <summary>
    /// Has no null guard, so it needs InitFirebase to have run first.
    /// </summary>
    public void InitFirebaseMessaging()
    {
        firebase.InitMessaging();
    }

    void DownloadServerInformation()
    {
        firebase.dbManager.DownloadServerInformation(OnDownloadServerInformationSucccess);

    }

    /// <summary>
    /// Reads the response as a JSON array and takes serverId and databasePrefix from each element,
    /// then passes the entry at selectedServer to the database manager. For example, with two
    /// servers and selectedServer 0, the first entry becomes active.
    /// </summary>
    void OnDownloadServerInformationSucccess(string _response)
    {
        var response = JSON.Parse(_response) as JSONArray;

        serverInformation = new List<ServerInformation>();

        for (int i = 0; i < response.Count; i++)
        {
            ServerInformation serverInfo = new ServerInformation
            {
                serverId = response[i]["serverId"],
                databasePrefix = response[i]["databasePrefix"]
            };
            serverInformation.Add(serverInfo);
        }

        firebase.dbManager.updateServer(serverInformation[selectedServer]);

    }

    public string currentServerName()
    {
        return serverInformation[selectedServer].serverId;
    }

    /// <summary>
    /// Wraps around: with 3 servers and index 2, the index goes to 3, which is at least the count,
    /// so it resets to 0. The new entry is then passed to the database manager.
    /// </summary>
    public void selectNextServer()
    {
        selectedServer++;
        if (selectedServer >= serverInformation.Count)
        {
            selectedServer = 0;
        }

        firebase.dbManager.updateServer(serverInformation[selectedServer]);
    }

    public void CheckForUserName(string _userName, Action<bool> onSucces, Action onFail)
    {
        firebase.dbManager.CheckIfUserNameExists(_userName, onSucces, onFail);
    }


    public void CheckDefaultData(string _userId, Action onNewAccount, Action<string> onExistingAccount, Action<string, string> onFail)
    {
        firebase.dbManager.CheckDefaultData(_userId, onNewAccount, onExistingAccount, onFail);
    }

    public void SetDefaultData(string _userId, string _userName, string _displayName, Action<string> onSuccess, Action<string, string> onFail)
    {
        firebase.dbManager.SetDefaultData(_userId, _userName, _displayName, onSuccess, onFail);
    }





    public void GetUserProfileById(string _userId, Action<string> _onSuccess, Action<string> _onFail)
    {
        firebase.dbManager.GetUserProfileById(_userId, _onSuccess, _onFail);
    }

    /// <summary>
    /// Unlike its neighbours, this goes through FirebaseFunctionsManager and not through the
    /// database manager.
    /// </summary>
    public void DownloadConfigList(Action<JSONArray> _onSuccess, Action<string> _onFail)
    {
        FirebaseFunctionsManager.DownloadConfigList(_onSuccess, _onFail);
    }

    public void DownloadConfigs(JSONArray configKeys, Action<JSONArray> _onSuccess, Action<string> _onFail)
    {
        firebase.dbManager.DownloadConfigs(configKeys, _onSuccess, _onFail);
    }

    public void ChangeDatabase()
    {
        firebase.dbManager.ChangeDatabase();
    }

    public void NukeGames(string _userId, Action _onSuccess, Action<string> _onFail)
    {
        firebase.dbManager.NukeGames(_userId, _onSuccess, _onFail);

    }

    public void DownloadUserDetail(string _userId, Action<JSONObject> _onSuccess, Action<string> _onFail)
    {
        firebase.dbManager.DownloadUserDetail(_userId, _onSuccess, _onFail);
    }



    public void DownloadGame(string gameId, Action<string, string> _onSuccess)
    {
        firebase.dbManager.DownloadGame(gameId, _onSuccess);
    }

    public void DownloadUserGames(string _userId, Action<JSONObject> _onSuccess, Action<string> _onFail)
    {
        firebase.dbManager.DownloadUserGames(_userId, _onSuccess, _onFail);
    }
    public void GetSomeRandomUsers(int numberOfUsers, Action<string> _onSuccess, Action<string> _onFail)
    {
        firebase.dbManager.GetSomeRandomUsers(numberOfUsers, _onSuccess, _onFail);
    }
    public void GetUserProfileByName(string _userName, Action<string> _onSuccess, Action<string> _onFail)
    {
        firebase.dbManager.GetUserProfileByName(_userName, _onSuccess, _onFail);
    }

    public void DownloadGameDetail(string _gameId, Action<JSONObject> _onSuccess, Action<string> _onFail)
    {
        firebase.dbManager.DownloadGameDetail(_gameId, _onSuccess, _onFail);
    }


    // Realtime Databasse
    public void RegisterToNewGame(string _userId, EventHandler<ChildChangedEventArgs> _onNewGameAddedCallback)
    {
        firebase.dbManager.RegisterToNewGame(_userId, _onNewGameAddedCallback);
    }

    public void RegisterToGameDetailChanged(string _userId, string _gameId, EventHandler<ValueChangedEventArgs> _onGameChangedCallback)
    {
        firebase.dbManager.RegisterToGameDetailChanged(_userId, _gameId, _onGameChangedCallback);
    }

    public void RegisterToOnlineStatusChanged(string _userId, EventHandler<ValueChangedEventArgs> _onOnlineStatusChangedCallback)
    {
        firebase.dbManager.RegisterToOnlineStatusChanged(_userId, _onOnlineStatusChangedCallback);
    }

    public void RegisterToUserSummaryChanged(string _userId, EventHandler<ValueChangedEventArgs> _onUserSummaryValueChangedCallback)
    {
        firebase.dbManager.RegisterToUserSummaryChanged(_userId, _onUserSummaryValueChangedCallback);
    }

    public void RegisterToFriendInfoChanged(string _userId, EventHandler<ValueChangedEventArgs> _onFriendValueChangedCallback)
    {
        firebase.dbManager.RegisterToFriendInfoChanged(_userId, _onFriendValueChangedCallback);
    }

    public void RegisterToUserDetailChanged(string _userId, EventHandler<ValueChangedEventArgs> _onFriendValueChangedCallback)
    {
        firebase.dbManager.RegisterToUserDetailChanged(_userId, _onFriendValueChangedCallback);
    }

    public void registerToken(string _userId, string token)
    {
        firebase.dbManager.registerToken(_userId, token);
    }

    public void unregisterToken(string _userId, string token)
    {
        firebase.dbManager.unregisterToken(_userId, token);
    }


    public void UpdateLoginTimeStamp(string _userId, string gameId)
    {
        firebase.dbManager.UpdateLoginTimeStamp(_userId, gameId);
    }

    public void UpdateSetOffline(string _userId)
    {
        firebase.dbManager.UpdateSetOffline(_userId);
    }

    public void UpdateCurrentlyWatching(string _userId, string _gameId)
    {
        firebase.dbManager.UpdateCurrentlyWatching(_userId, _gameId);
    }


    /// <summary>
    /// Returns without doing anything while the no-escape popup is open, which OnSaveGameFailure
    /// opens. As a result, no new saves are queued after a failure.
    /// </summary>
    public void AddGame(Game game, System.Action<string> _onSuccess)
    {
        if (UIManager.Instance.IsNoEscapeShown())
        {
            return;
        }

        // New GUIDs are picked before the JSON is read, so the request carries them.
        GameManager.Instance.userData.PickNewGameGuid(game);

        var user = game.LocalPlayer.User;
        GameManager.Instance.userData.PickNewUserGuid(user);


        // The JSON is read now, when the request is enqueued, and not when the queued request
        // runs.
        var gameDetail = game.DetailJSONObject;
        var gameSummary = game.SummaryJSONObject;

        var userDetail = user.AsJSONObject;
        var userSummary = user.UserSummaryJSONObject;

        saveRequests.Enqueue(() =>
        {
            FirebaseFunctionsManager.AddGame(
                gameDetail,
                gameSummary,
                userDetail,
                userSummary,
                (result) =>
                {
                    // Exceptions from the caller's callback are logged here so that
                    // OnQueuedSaveCompletedSuccessfully still runs; if it did not, saveInFlight
                    // would stay true and the queue would stall.
                    try
                    {
                        user.EnsurePlaySomeoneNewValueChosen();
                        _onSuccess.Invoke(result);
                    }
                    catch (SystemException ex)
                    {
                        BLLogger.LogException(ex);
                    }

                    OnQueuedSaveCompletedSuccessfully();
                },
                OnSaveGameFailure);
        });

        PumpSaveQueue();
    }

    /// <summary>
    /// Goes to FirebaseFunctionsManager directly and skips the save queue, so it can run while a
    /// queued save is in flight. Failures still go to OnSaveGameFailure.
    /// </summary>
    public void UpdateUserName(User user, string username, string displayName, Action _onSuccess)
    {
        if (UIManager.Instance.IsNoEscapeShown())
        {
            return;
        }


        FirebaseFunctionsManager.UpdateUserName(username, displayName, _onSuccess, OnSaveGameFailure, 3);
    }
    /// <summary>
    /// Uses the same queued pattern as AddGame, but for the user only.
    /// </summary>
    public void UpdateUser(User user, Action _onSuccess)
    {
        if (UIManager.Instance.IsNoEscapeShown())
        {
            return;
        }

        GameManager.Instance.userData.PickNewUserGuid(user);

        var userDetail = user.AsJSONObject;
        var userSummary = user.UserSummaryJSONObject;

        saveRequests.Enqueue(() =>
        {
            FirebaseFunctionsManager.UpdateUserState(userDetail, userSummary, () =>
            {
                try
                {
                    user.EnsurePlaySomeoneNewValueChosen();
                    _onSuccess.Invoke();
                }
                catch (SystemException ex)
                {
                    BLLogger.LogException(ex);
                }

                OnQueuedSaveCompletedSuccessfully();
            }, OnSaveGameFailure);
        });

        PumpSaveQueue();
    }

    public void UpdateGameAndUser(Game game, Action _onSuccess)
    {
        // Tutorial games are never saved, and _onSuccess is not called for them.
        if (UIManager.Instance.IsNoEscapeShown() || game.IsTutorialGame)
        {
            return;
        }

        GameManager.Instance.userData.PickNewGameGuid(game);

        var user = game.LocalPlayer.User;
        GameManager.Instance.userData.PickNewUserGuid(user);

        var gameId = game.GameId;

        var gameDetail = game.DetailJSONObject;
        var gameSummary = game.SummaryJSONObject;

        var userDetail = user.AsJSONObject;
        var userSummary = user.UserSummaryJSONObject;

        saveRequests.Enqueue(() =>
        {
            FirebaseFunctionsManager.UpdateGameAndUser(
                gameId,
                gameDetail,
                gameSummary,
                userDetail,
                userSummary,
                () =>
                {
                    try
                    {
                        user.EnsurePlaySomeoneNewValueChosen();
                        _onSuccess.Invoke();
                    }
                    catch (SystemException ex)
                    {
                        BLLogger.LogException(ex);
                    }

                    OnQueuedSaveCompletedSuccessfully();
                },
                OnSaveGameFailure);
        });

        PumpSaveQueue();
    }



    public void GetNeededSuffix(string userName, int numberOfTries, Action<string, string> OnSuffixFoundSuccess, Action<string, string> OnSuffixFoundFailure)
    {
        firebase.dbManager.GetNeededSuffix(userName, numberOfTries, OnSuffixFoundSuccess, OnSuffixFoundFailure);
    }

    //Each server has it's own pool of matchmaking games, not a global one
    public void DownloadMatchmakingQueue(System.Action<string> _onSuccess, System.Action<string> _onFailure)
    {
        firebase.dbManager.DownloadMatchmakingQueue(_onSuccess, _onFailure);
    }

    /// <summary>
    /// Checks run in order. If ALeft is positive and a bot is returned, a game is started against
    /// that bot. If not, the same check runs with BLeft. If neither applies, the matchmaking queue
    /// is downloaded and a game is claimed or made from it.
    /// </summary>
    public void ClaimOrMakeMatchmakingGame(System.Action<LocalGame> claimedExistingGame, System.Action newGameMade, System.Action TooManyGames, System.Action<string> failed)
    {
        User user = GameManager.Instance.userData.User;

        if (user.ALeft > 0)
        {
            BotPlayer bot = GameManager.Instance.userData.GetRandomBotOpponent(false);
            if (bot != null)
            {
                AnalyticsManager.Instance.TrackUserNameSearched(GameManager.Instance.userData.User, bot.UserName);

                GameManager.Instance.saveStateManager.GetUserProfileByName(
                    bot.UserName,
                        (_reponse) =>
                        {
                            // An empty profile logs an error and calls none of the callbacks. A
                            // non-empty one raises the lobby event and calls newGameMade only once
                            // the pending game's rack is ready.
                            if (!string.IsNullOrEmpty(_reponse))
                            {
                                WordsUser wordsUser = new WordsUser(_reponse);

                                GameManager.Instance.eventManager.OnLobbyPlayerChecked.Invoke(wordsUser, GameStartMode.SmartMatch);

                                StartCoroutine(CallbackWhenPendingGameReady(newGameMade));

                            }
                            else
                            {
                                Debug.LogError("Error finding opponent");
                            }
                        },
                        (_reponse) =>
                        {
                            failed(_reponse);
                        });


                return;
            }
        }

        // This is reached when ALeft is not positive or when no bot came back for it.
        if (user.BLeft > 0)
        {
            BotPlayer bot = GameManager.Instance.userData.GetRandomBotOpponent(true);
            if (bot != null)
            {
                AnalyticsManager.Instance.TrackUserNameSearched(GameManager.Instance.userData.User, bot.UserName);

                GameManager.Instance.saveStateManager.GetUserProfileByName(
                    bot.UserName,
                        (_reponse) =>
                        {
                            if (!string.IsNullOrEmpty(_reponse))
                            {
                                WordsUser wordsUser = new WordsUser(_reponse);

                                GameManager.Instance.eventManager.OnLobbyPlayerChecked.Invoke(wordsUser, GameStartMode.SmartMatch);

                                StartCoroutine(CallbackWhenPendingGameReady(newGameMade));

                            }
                            else
                            {
                                Debug.LogError("Error finding opponent");
                            }
                        },
                        (_reponse) =>
                        {
                            failed(_reponse);
                        });


                return;
            }
        }

        DownloadMatchmakingQueue((string gameListStr) =>
        {
            // An empty response is treated as an empty queue.
            JSONObject jsonObj = string.IsNullOrEmpty(gameListStr) ? new JSONObject() : JSON.Parse(gameListStr) as JSONObject;
            MatchMakingGame bestSuitableGame = null;

            float bestRank = 0;
            List<MatchMakingGame> suitableGames = new List<MatchMakingGame>();
            List<MatchMakingGame> outdatedGames = new List<MatchMakingGame>();

            // Games created before this time count as outdated. For example, at time 1,000,000
            // with a threshold of 60,000 the cut-off is 940,000, so a game created at 900,000 is
            // outdated.
            long oldestSuitableCreationDate = Epoch.CurrentMillsecond() - GameManager.Instance.designInformation.SmartmatchQueueRedThresholdMilliseconds;
            int numberOfGamesCreatedBySelf = 0;


            // Counts distinct users among the viable games rather than games; it is compared
            // against TargetSmartmatchQueue below.
            HashSet<string> userIdsInQueue = new HashSet<string>();

            foreach (var kvp in jsonObj)
            {
                MatchMakingGame matchMakingGame = new MatchMakingGame(kvp.Key, kvp.Value.AsObject);

                // The user's own games are counted whether or not they are viable.
                if (matchMakingGame.userId == user.UserId)
                {
                    numberOfGamesCreatedBySelf++;
                }

                if (matchMakingGame.isViable(user))
                {
                    suitableGames.Add(matchMakingGame);
                    if (!userIdsInQueue.Contains(matchMakingGame.userId))
                    {
                        userIdsInQueue.Add(matchMakingGame.userId);
                    }
                }
            }

            // Sorts oldest first, so the outdated games and the top third are both taken from the
            // oldest end.
            suitableGames.Sort((MatchMakingGame lhs, MatchMakingGame rhs) =>
            {
                return lhs.creationDate.CompareTo(rhs.creationDate);
            });

            List<MatchMakingGame> topGames = new List<MatchMakingGame>();

            for (int i = 0; i < suitableGames.Count; i++)
            {
                MatchMakingGame game = suitableGames[i];
                if (game.creationDate < oldestSuitableCreationDate)
                {
                    outdatedGames.Add(game);
                }

                // Keeps roughly the oldest third. With 7 suitable games, 7 × 0.3334 = 2.3338, so
                // indices 0, 1 and 2 pass.
                if (i < (suitableGames.Count * 0.3334f))
                {
                    topGames.Add(game);
                }
            }

            foreach (MatchMakingGame game in topGames)
            {
                float rank = game.rank(user);
                // The first game is always taken. Because the test is a strict greater-than, on a
                // tie the earlier, older game wins.
                if (bestSuitableGame == null || rank > bestRank)
                {
                    bestSuitableGame = game;
                    bestRank = rank;
                }
            }

            MatchMakingGame selectedGame = null;
            // An outdated game, picked at random, comes first. If there is none, a new game is
            // made while there are fewer distinct users than the target; otherwise the best-ranked
            // game is claimed.
            if (outdatedGames.Count > 0)
            {
                //Connect to outdated game
                var rndIndex = UnityEngine.Random.Range(0, outdatedGames.Count);
                selectedGame = outdatedGames[rndIndex];
            }
            else
            {
                if (userIdsInQueue.Count < GameManager.Instance.designInformation.TargetSmartmatchQueue)
                {
                    //Make new game
                    selectedGame = null;
                }
                else
                {
                    //Connect to highest ranked game
                    selectedGame = bestSuitableGame;
                }
            }


            // This limit is checked after selection and overrides both outcomes, so TooManyGames
            // is all that is called.
            if (numberOfGamesCreatedBySelf >= GameManager.Instance.designInformation.SmartmatchGamesLimit)
            {
                //User has too many waiting games, cant match them yet
                TooManyGames();
                return;
            }
            else if (selectedGame == null)
            {
                // Starts a game against the placeholder matchmaking user and waits for the rack
                // before calling newGameMade.
                GameManager.Instance.eventManager.OnLobbyPlayerChecked.Invoke(WordsUser.MatchmakingUser(), GameStartMode.SmartMatch);

                StartCoroutine(CallbackWhenPendingGameReady(newGameMade));

            }
            else
            {
                //Claim exsisting entry
                GameManager.Instance.saveStateManager.FirebaseDatabaseManager.ClaimMatchmakingGame(selectedGame.gameId, user.DisplayName, (gameId, detail, summary) =>
                {
                    LocalGame localGame = GameManager.Instance.userData.GetLocalGame(gameId, detail, summary);
                    claimedExistingGame(localGame);
                },
                () =>
                {
                    newGameMade();
                },
                failed);
            }

        }, failed);
    }

    /// <summary>
    /// WaitUntil re-checks the condition every frame, dereferencing pendingGame and LocalPlayer
    /// each time.
    /// </summary>
    IEnumerator CallbackWhenPendingGameReady(System.Action callback)
    {
        yield return new WaitUntil(() => GameManager.Instance.userData.pendingGame.LocalPlayer.IsRackReady);

        callback();
    }

    /// <summary>
    /// Follows the UpdateGameAndUser pattern and also sends the matchmaking entry.
    /// GetMatchMakingGame is called when the queued request runs, not when it is enqueued.
    /// </summary>
    public void CreateMatchmakingEntryAndUpdateGameAndUser(Game game, Action _onSuccess)
    {
        if (UIManager.Instance.IsNoEscapeShown())
        {
            return;
        }

        GameManager.Instance.userData.PickNewGameGuid(game);

        var user = game.LocalPlayer.User;
        GameManager.Instance.userData.PickNewUserGuid(user);

        var gameId = game.GameId;

        var gameDetail = game.DetailJSONObject;
        var gameSummary = game.SummaryJSONObject;

        var userDetail = user.AsJSONObject;
        var userSummary = user.UserSummaryJSONObject;

        saveRequests.Enqueue(() =>
        {
            FirebaseFunctionsManager.CreateMatchmakingGame(
                    gameId,
                    gameDetail,
                    gameSummary,
                    userDetail,
                    userSummary,
                    game.GetMatchMakingGame().AsJSONObject,
                    () =>
                    {
                        try
                        {
                            user.EnsurePlaySomeoneNewValueChosen();
                            _onSuccess.Invoke();
                        }
                        catch (SystemException ex)
                        {
                            BLLogger.LogException(ex);
                        }

                        OnQueuedSaveCompletedSuccessfully();
                    },
                    OnSaveGameFailure);
        });

        PumpSaveQueue();
    }

    /// <summary>
    /// Save closures waiting to be sent. The head stays in the queue until its success callback
    /// removes it.
    /// </summary>
    Queue<System.Action> saveRequests = new Queue<System.Action>();

    /// <summary>
    /// Sends the save request at the head of the queue,
    /// unless the queue is empty or a save is already in flight.
    /// </summary>
    private void PumpSaveQueue()
    {
        if (saveRequests.Count == 0 || saveInFlight)
        {
            return;
        }

        // peek to keep the request enqueued til we know
        // whether we have to retry or continue

        var saveRequest = saveRequests.Peek();
        // The flag is set before the call, so a request that completes synchronously clears it
        // afterwards instead of having it overwritten.
        saveInFlight = true;
        saveRequest();
    }

    /// <summary>
    /// True from the moment a request is sent until its success or failure callback runs.
    /// </summary>
    bool saveInFlight = false;

    private void OnQueuedSaveCompletedSuccessfully()
    {
        saveInFlight = false;

        // Guards Dequeue, which would throw on an empty queue.
        if (saveRequests.Count == 0)
        {
            return;
        }

        // dequeue the no-longer-needed save request

        saveRequests.Dequeue();

        PumpSaveQueue();
    }

    /// <summary>
    /// Clears the flag but leaves the failed request at the head. The popup it opens makes the save
    /// methods return early, so nothing more is queued.
    /// </summary>
    public void OnSaveGameFailure(string error)
    {
        saveInFlight = false;
        BLLogger.LogError(error);
        UIManager.Instance.OpenNoEscapePopupWithError("Error", "Error saving game, Please restart the app and try again.", error, true);
    }

    public void ApplyMoveAndSave(Move move, Game game, Action OnSaveComplete)
    {
        StartCoroutine(DoApplyMoveAndSave(move, game, OnSaveComplete));
    }

    /// <summary>
    /// Non-null only while move.Apply is running; IsSumbittingMove reads it.
    /// </summary>
    IEnumerator runningCoroutine;

    public IEnumerator DoApplyMoveAndSave(Move move, Game game, Action OnSaveComplete)
    {
        runningCoroutine = move.Apply(game);

        // The move has to finish applying before the game is serialised for saving.
        yield return StartCoroutine(runningCoroutine);

        if (!game.IsTutorialGame)
        {
            // An end-turn move against the matchmaking placeholder, other than a resign, creates a
            // matchmaking entry. Every other move does a normal update. For tutorial games nothing
            // is saved and OnSaveComplete is never called.
            if (move.IsEndTurnMove
                && (game.RemotePlayer.IsMatchmakingPlaceholderUser())
                && move.GetTypeCode() != ResignGameMove.TypeCode)
            {
                CreateMatchmakingEntryAndUpdateGameAndUser(game, OnSaveComplete);
            }
            else
            {
                UpdateGameAndUser(game, OnSaveComplete);
            }
        }

        // Cleared once the save is enqueued, not once the server confirms it, so IsSumbittingMove
        // returns false while the save may still be pending.
        runningCoroutine = null;
    }

    /// <summary>
    /// Applies the move without saving and does not set runningCoroutine.
    /// </summary>
    public IEnumerator ApplyMoveNoSave(Move move, Game game)
    {
        yield return StartCoroutine(move.Apply(game));
    }

    public bool IsSumbittingMove()
    {
        return runningCoroutine != null;
    }
}
