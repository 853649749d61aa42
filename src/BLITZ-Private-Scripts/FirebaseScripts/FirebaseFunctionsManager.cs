/*
 * Sends the game's requests to named HTTPS callable cloud functions and hands each result back
 * through caller-supplied callbacks. Every request body starts from GetDefaultData, which nests
 * device, session and app details under "Defaults"; each method then adds its own top-level fields
 * and calls CallAsync, and the reply is handled in a ContinueWith continuation. Club and game
 * requests share CheckRequestFail, which turns a server error message into an enum status code.
 * Username, game-state, archive and reject calls resubmit themselves after a growing delay when
 * IsLockFailure matches the error. Outgoing JSON is converted by Convert and Deserialize into
 * plain dictionaries, lists and primitives that the Firebase SDK can serialize.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System;
using System.Threading.Tasks;
using Firebase.Auth;
using Firebase.Database;
using Firebase;
using SimpleJSON;
using Firebase.Messaging;
using System.Linq;

/// <summary>
/// All state here is static and shared by every caller: the server id, the session id and a single
/// deferred action waiting for the server id.
/// </summary>
public static class FirebaseFunctionsManager
{
    /// <summary>
    /// Null means the server id is not known yet. DownloadConfigList waits for it through
    /// pendingServerId, while the other requests send whatever value is current, null included.
    /// </summary>
    static public string serverId = null;
    /// <summary>
    /// Backing field for SessionId. Because it is public, setting it directly replaces the
    /// generated id; setting it to null or empty makes the next read generate a new one.
    /// </summary>
    static public string sessionId;

    static public string SessionId
    {
        get
        {
            // Both null and empty count as unset, so the GUID is created lazily on first read and
            // then reused for every request in this process.
            if (string.IsNullOrEmpty(sessionId))
            {
                sessionId = Guid.NewGuid().ToString();
            }
            return sessionId;
        }
    }

    /// <summary>
    /// Builds a fresh outer dictionary on each call, so callers can add their own keys without
    /// affecting other requests. The result has a single "Defaults" entry, and callers add
    /// "ServerId" and the API-specific fields beside it.
    /// </summary>
    static public Dictionary<string, object> GetDefaultData(string APIName)
    {
        Dictionary<string, object> fullData = new Dictionary<string, object>();
        Dictionary<string, object> defaultData = new Dictionary<string, object>();
        // UserId is left out entirely, rather than sent as null, when there is no auth manager or
        // no signed-in user.
        if (GameManager.Instance.saveStateManager.FirebaseAuthManager != null && GameManager.Instance.saveStateManager.FirebaseAuthManager.user != null)
        {
            defaultData["UserId"] = GameManager.Instance.saveStateManager.FirebaseAuthManager.user.UserId;
        }
        defaultData["SessionId"] = SessionId;
        defaultData["Device"] = SystemInfo.deviceUniqueIdentifier;
        defaultData["AppId"] = Application.identifier;
        defaultData["AppVersion"] = CurrentBundleVersion.fullVersion;
        defaultData["Os"] = SystemInfo.operatingSystem;
        defaultData["DeviceName"] = SystemInfo.deviceName;
        defaultData["DeviceModel"] = SystemInfo.deviceModel;
        // The client clock in milliseconds is sent as a string, not a number, so the server
        // receives it as text.
        defaultData["ClientTimestamp"] = Epoch.ClientTimeCurrentMillsecond().ToString();
        // The API name is repeated inside the body, so the server-side function can see which call
        // the defaults belong to.
        defaultData["APIName"] = APIName;
        fullData["Defaults"] = defaultData;
        return fullData;
    }

    /// <summary>
    /// Only one deferred action fits here: a second assignment before DoPendingServerIdAction runs
    /// replaces the first.
    /// </summary>
    static public Action pendingServerId;
    /// <summary>
    /// Runs the stored action, if any, and then clears the slot, so each stored action runs at most
    /// once per assignment.
    /// </summary>
    static public void DoPendingServerIdAction()
    {
        if (pendingServerId != null)
        {
            pendingServerId();
            pendingServerId = null;
        }
    }

    /// <summary>
    /// Fetches the configuration list as a JSON array. When the server id is not known yet, nothing
    /// is sent; the call is parked and replayed when DoPendingServerIdAction runs.
    /// </summary>
    public static void DownloadConfigList(Action<JSONArray> _onSuccess, Action<string> _onFail)
    {
        if (serverId == null)
        {
            // The lambda captures both callbacks, so the replayed call reports to the same caller
            // as the original request.
            pendingServerId = () =>
            {
                DownloadConfigList(_onSuccess, _onFail);
            };
            return;
        }

        string APIName = "GetConfigList";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;

        // The callbacks run inside the task continuation, not necessarily on the calling thread.
        function.CallAsync(data).ContinueWith((task) =>
        {
            // A faulted or incomplete call reports only the API name; the exception text is not
            // passed on.
            if (!task.IsCompleted || task.IsFaulted)
            {
                _onFail(string.Format("Error calling API: {0}", APIName));
            }
            else
            {
                object val = task.Result.Data;
                Dictionary<object, object> result = (Dictionary<object, object>)val;

                // The config list arrives as a JSON string inside the result dictionary. It is not
                // a nested object, which is why it is parsed with SimpleJSON below.
                string JSONString = result["ConfigListJSON"] as string;

                // ServerTime is optional in the reply; when it is present, Epoch is given it
                // before the success callback runs.
                if (result.ContainsKey("ServerTime"))
                {
                    Epoch.GotServerTime(result["ServerTime"] as string);
                }

                // The `as` cast yields null when the parsed text is not a JSON array, and that
                // null is passed to _onSuccess unchanged.
                JSONArray JSON = SimpleJSON.JSONNode.Parse(JSONString) as JSONArray;

                _onSuccess(JSON);
            }
        });

    }

    /// <summary>
    /// Asks the server to change the username and display name across every known server. On a lock
    /// failure it resubmits itself with triesLeft reduced by one: four attempts in all when the
    /// default of 3 is used.
    /// </summary>
    static public void UpdateUserName(string username, string displayName, Action _onSuccess, Action<string> _onFail, int triesLeft = 3)
    {
        string APIName = "UpdateUserName";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["UserName"] = username;
        data["DisplayName"] = displayName;
        // The remaining retry count is sent with each attempt, so the server receives 3, 2, 1,
        // then 0.
        data["RetriesLeft"] = triesLeft;
        // The servers are sent as a map from database prefix to 1, so two entries with the same
        // prefix collapse into one key.
        Dictionary<object, object> serversDict = new Dictionary<object, object>();
        foreach (ServerInformation info in GameManager.Instance.saveStateManager.serverInformation)
        {
            serversDict[info.databasePrefix] = 1;
        }
        data["Servers"] = serversDict;

        function.CallAsync(data).ContinueWith((task) =>
        {

            // The lock check comes before the generic failure check; without that order, a lock
            // error would be reported as a plain failure and never retried.
            if (IsLockFailure(task))
            {
                if (triesLeft > 0)
                {
                    // The delay triples with each retry: triesLeft 3 gives 0.25·3⁰ = 0.25 s, 2
                    // gives 0.75 s and 1 gives 2.25 s. At 0 the else branch gives up.
                    float delay = 0.25f * Mathf.Pow(3, 3 - triesLeft);
                    // The retry is scheduled through UIManager, so it needs that instance to exist
                    // when the lock error arrives.
                    UIManager.Instance.ScheduleCallback(delay, () => {
                        UpdateUserName(username, displayName, _onSuccess, _onFail, triesLeft - 1);
                    });
                }
                else
                {
                    BLLogger.LogError("Got a lock error attempting to " + APIName + ": out of retrys!");
                    _onFail("Got a lock error attempting to " + APIName);
                }
            }
            else if (!task.IsCompleted || task.IsFaulted)
            {
                _onFail("Error updating username");
            }
            else
            {
                _onSuccess();
            }
        });
    }

    /// <summary>
    /// Passing "NEW" as the game id makes DoUpdateUserAndGameState include the game fields. The
    /// server's reply must then contain a string "GameId", which becomes the id of the created
    /// game.
    /// </summary>
    static public void AddGame(JSONObject gameDetailJson, JSONObject gameSummaryJson, JSONObject userDetailJson, JSONObject userSummaryJson, Action<string> _onSuccess, Action<string> _onError)
    {
        DoUpdateUserAndGameState("NEW", gameDetailJson, gameSummaryJson, userDetailJson, userSummaryJson, null, (Dictionary<object, object> result) =>
        {
            string gameId = (string)result["GameId"];
            _onSuccess(gameId);
        }, _onError);
    }
    
    /// <summary>
    /// A null game id leaves out GameDetail and GameSummary, so only the user's detail and summary
    /// are written.
    /// </summary>
    static public void UpdateUserState(JSONObject userDetailJson, JSONObject userSummaryJson, Action _onSuccess, Action<string> _onError)
    {
        DoUpdateUserAndGameState(null, null, null, userDetailJson, userSummaryJson, null, (Dictionary<object, object> result) =>
        {
            _onSuccess();
        }, _onError);
    }
    
    /// <summary>
    /// Updates an existing game and the user together, using the given game id and no matchmaking
    /// data.
    /// </summary>
    static public void UpdateGameAndUser(string gameId, JSONObject gameDetailJson, JSONObject gameSummaryJson, JSONObject userDetailJson, JSONObject userSummaryJson, Action _onSuccess, Action<string> _onError)
    {
        DoUpdateUserAndGameState(gameId, gameDetailJson, gameSummaryJson, userDetailJson, userSummaryJson, null, (Dictionary<object, object> result) =>
        {
            _onSuccess();
        }, _onError);
    }

    /// <summary>
    /// Same as UpdateGameAndUser but adds MatchmakingData; the server's reply dictionary is
    /// discarded.
    /// </summary>
    static public void CreateMatchmakingGame(string gameId, JSONObject gameDetailJson, JSONObject gameSummaryJson, JSONObject userDetailJson, JSONObject userSummaryJson, JSONObject matchmakingObject, Action _onSuccess, Action<string> _onError)
    {
        DoUpdateUserAndGameState(gameId, gameDetailJson, gameSummaryJson, userDetailJson, userSummaryJson, matchmakingObject, (Dictionary<object, object> result) =>
        {
            _onSuccess();
        }, _onError);
    }

    /// <summary>
    /// Shared request behind the four public game and user writes. Which sections are sent depends
    /// on which arguments are non-null. Lock failures are retried with the same 0.25 s, 0.75 s,
    /// 2.25 s schedule as UpdateUserName, and every other failure goes to _onError with the first
    /// inner exception message.
    /// </summary>
    static private void DoUpdateUserAndGameState(string gameId, JSONObject gameDetailJson, JSONObject gameSummaryJson, JSONObject userDetailJson, JSONObject userSummaryJson, JSONObject matchmakingJson, Action<Dictionary<object, object>> _onSuccess, Action<string> _onError, int triesLeft = 3)
    {
        string APIName = "UpdateUserAndGameState";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        // The game detail and summary go together and only when gameId is set; both are converted
        // from JSON and stamped with a server timestamp.
        if (gameId != null)
        {
            data["GameId"] = gameId;
            data["GameDetail"] = AddTimestamp(Deserialize(gameDetailJson));
            data["GameSummary"] = AddTimestamp(Deserialize(gameSummaryJson));
        }

        // Only userDetailJson is tested, yet UserSummary is also deserialized inside this block,
        // so both must be supplied together.
        if (userDetailJson != null)
        {
            data["UserDetail"] = AddTimestamp(Deserialize(userDetailJson));
            data["UserSummary"] = AddTimestamp(Deserialize(userSummaryJson));
        }

        // Matchmaking data is optional and is stamped with a server timestamp like the other
        // sections.
        if (matchmakingJson != null)
        {
            data["MatchmakingData"] = AddTimestamp(Deserialize(matchmakingJson));
        }
        data["RetriesLeft"] = triesLeft;

        function.CallAsync(data).ContinueWith((task) =>
        {
            // Here the generic failure test comes first and the lock test is nested inside it.
            // Because IsLockFailure requires a faulted task, the result is the same as in
            // UpdateUserName.
            if (!task.IsCompleted || task.IsFaulted)
            {
                if (IsLockFailure(task))
                {
                    if (triesLeft > 0)
                    {
                        float delay = 0.25f * Mathf.Pow(3, 3 - triesLeft);
                        UIManager.Instance.ScheduleCallback(delay, () => {
                            DoUpdateUserAndGameState(gameId, gameDetailJson, gameSummaryJson, userDetailJson, userSummaryJson, matchmakingJson, _onSuccess, _onError, triesLeft - 1);
                        });
                    }
                    else
                    {
                        BLLogger.LogError("Got a lock error attempting to " + APIName + ": out of retrys!");
                        _onError("Got a lock error attempting to " + APIName);
                    }
                }
                else
                {
                    // Without any inner exception, the message ends with an empty description, for
                    // example "UpdateUserAndGameState FAILED: ".
                    string errorDescription = string.Empty;
                    if (task != null && task.Exception != null && task.Exception.InnerExceptions.Count > 0)
                    {
                        errorDescription = task.Exception.InnerExceptions[0].Message;
                        BLLogger.LogError("Error: " + errorDescription);
                    }

                    string operationDescription = APIName + " FAILED: " + errorDescription;
                    BLLogger.LogError(operationDescription);
                    _onError(operationDescription);
                }
            }
            else
            {
                // On success the raw result dictionary is passed through unchanged, so each public
                // wrapper picks out the fields it needs.
                Dictionary<object, object> result = (Dictionary<object, object>)task.Result.Data;

                _onSuccess(result);
            }
        });

    }
    
    /// <summary>
    /// Creates a club and returns the new club id, which the server sends as a bare string.
    /// Status-code failures reach onFailure and all other errors reach onError.
    /// </summary>
    static public void CreateNewClub(string clubname, string clubDescription, string clubIcon, ClubType clubType, Action<string> onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "CreateNewClub";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubName"] = clubname;
        data["ClubDescription"] = clubDescription;
        data["ClubIcon"] = clubIcon;
        // Enums are sent by their member names, so renaming a ClubType member changes what the
        // server receives.
        data["ClubType"] = clubType.ToString();

        function.CallAsync(data).ContinueWith((task) =>
        {
            // A true result means a callback has already been called, so the method stops here.
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            string clubid = (string)task.Result.Data;
            onSuccess(clubid);
        });
    }
    
    /// <summary>
    /// Searches clubs by text. The reply is a list of dictionaries, and every key-value pair inside
    /// them becomes one ClubSummary built from the key and its value dictionary.
    /// </summary>
    static public void SearchForClubsContaining(string searchString, Action<List<ClubSummary>> onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "SearchForClubs";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["SearchString"] = searchString;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            List<object> result = (List<object>)task.Result.Data;
            List<ClubSummary> output = new List<ClubSummary>();
            // A malformed entry stops the loop and is only logged; onSuccess still runs with
            // whatever summaries were built before it, which may be an empty list.
            try
            {
                foreach (object item in result)
                {
                    Dictionary<object, object> itemDict = item as Dictionary<object, object>;
                    foreach (KeyValuePair<object, object> entry in itemDict)
                    {
                        output.Add(new ClubSummary((string)entry.Key, (Dictionary<object, object>)entry.Value));
                    }
                }
            }
            catch (Exception e)
            {
                BLLogger.LogException(e);
            }
            onSuccess(output);
        });
    }
    
    /// <summary>
    /// Unlike most club calls, success also carries a status code: the server returns a string that
    /// is converted to ClubRequestStatusCode.
    /// </summary>
    static public void RequestJoinClub(string clubId, Action<ClubRequestStatusCode> onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "RequestJoinClub";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            // If the returned string cannot be converted to the enum, the reply is treated as an
            // error and the exception text goes to onError.
            try
            {
                ClubRequestStatusCode requestResult = IxsaFenExtensions.ToEnum<ClubRequestStatusCode>((string)task.Result.Data);
                onSuccess(requestResult);
            }
            catch (Exception e)
            {
                onError("Error response received from server: " + e.ToString());
            }
        });
    }
    
    /// <summary>
    /// The club calls from here to UpdateClubDetails all follow the same pattern: default data plus
    /// ServerId, ClubId and the call's own fields, with CheckForClubRequestFailures handling every
    /// error and a parameterless onSuccess otherwise.
    /// </summary>
    static public void ApproveClubJoinRequest(string clubId, string requesterId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "ApproveClubJoinRequest";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;
        data["RequesterId"] = requesterId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    static public void RejectClubJoinRequest(string clubId, string requesterId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "RejectClubJoinRequest";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;
        data["RequesterId"] = requesterId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    /// <summary>
    /// The invitee is sent under "InviteeId".
    /// </summary>
    static public void SendClubInvite(string clubId, string inviteeUserId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "SendClubInvite";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;
        data["InviteeId"] = inviteeUserId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    static public void AcceptInvite(string clubId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "AcceptInvite";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    static public void DeclineInvite(string clubId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "DeclineInvite";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    /// <summary>
    /// The member to remove is sent under "TargetUserId", the same key UpdateUserStatus uses for
    /// its target.
    /// </summary>
    static public void KickPlayer(string clubId, string targetUserId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "KickPlayer";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;
        data["TargetUserId"] = targetUserId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }

    static public void LeaveClub(string clubId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "LeaveClub";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    static public void DisbandClub(string clubId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "DisbandClub";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    static public void SetNewLeader(string clubId, string newLeaderId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "SetNewLeader";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;
        data["NewLeader"] = newLeaderId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    /// <summary>
    /// The new membership level travels as its enum member name, for example newStatus.ToString().
    /// </summary>
    static public void UpdateUserStatus(string clubId, string targetUserId, ClubMembershipLevel newStatus, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "UpdateUserStatus";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;
        data["TargetUserId"] = targetUserId;
        data["NewStatus"] = newStatus.ToString();

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    /// <summary>
    /// All four club fields are sent on every call; there is no partial update here, so unchanged
    /// values must be passed back in.
    /// </summary>
    static public void UpdateClubDetails(string clubId, string newClubName, string newClubDescription, string newClubIcon, ClubType newClubType, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        string APIName = "UpdateClubDetails";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;
        data["NewClubName"] = newClubName;
        data["NewClubDescription"] = newClubDescription;
        data["NewClubIcon"] = newClubIcon;
        data["NewClubType"] = newClubType.ToString();

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (CheckForClubRequestFailures(APIName, task, onFailure, onError))
                return;

            onSuccess();
        });
    }
    
    /// <summary>
    /// Archives a game, retrying lock failures with the same schedule as the other retrying calls.
    /// Other server errors are mapped to GameRequestStatusCode through CheckRequestFail.
    /// </summary>
    static public void ArchiveGame(string gameId, Action onSuccess, Action<GameRequestStatusCode> onFailure, Action<string> onError, int triesLeft = 3)
    {
        string APIName = "ArchiveGame";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["GameId"] = gameId;
        // The retry count travels with the request, as it does in UpdateUserName.
        data["RetriesLeft"] = triesLeft;

        function.CallAsync(data).ContinueWith((task) =>
        {
            // The lock test must come before CheckRequestFail, which would otherwise report the
            // lock error through onFailure or onError and stop any retry.
            if (IsLockFailure(task))
            {
                if (triesLeft > 0)
                {
                    float delay = 0.25f * Mathf.Pow(3, 3 - triesLeft);
                    UIManager.Instance.ScheduleCallback(delay, () =>
                    {
                        ArchiveGame(gameId, onSuccess, onFailure, onError, triesLeft - 1);
                    });
                }
                else
                {
                    BLLogger.LogError("Got a lock error attempting to " + APIName + ": out of retrys!");
                    onError("Got a lock error attempting to " + APIName);
                }
            }
            else if (CheckRequestFail(APIName, task, onFailure, onError, GameRequestStatusCode.UnknownCode))
            {
                return;
            }
            else
            {
                onSuccess();
            }
        });
    }
    
    /// <summary>
    /// Rejects a game with the given name, using the same lock-retry and failure mapping as
    /// ArchiveGame.
    /// </summary>
    static public void RejectGame(string gameId, string name, Action onSuccess, Action<GameRequestStatusCode> onFailure, Action<string> onError, int triesLeft = 3)
    {
        string APIName = "RejectGame";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["GameId"] = gameId;
        data["Name"] = name;
        data["RetriesLeft"] = triesLeft;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (IsLockFailure(task))
            {
                if (triesLeft > 0)
                {
                    float delay = 0.25f * Mathf.Pow(3, 3 - triesLeft);
                    UIManager.Instance.ScheduleCallback(delay, () =>
                    {
                        RejectGame(gameId, name, onSuccess, onFailure, onError, triesLeft - 1);
                    });
                }
                else
                {
                    BLLogger.LogError("Got a lock error attempting to " + APIName + ": out of retrys!");
                    onError("Got a lock error attempting to " + APIName);
                }
            }
            else if (CheckRequestFail(APIName, task, onFailure, onError, GameRequestStatusCode.UnknownCode))
            {
                return;
            }
            else
            {
                onSuccess();
            }
        });
    }
    
    /// <summary>
    /// Fixes the enum type to ClubRequestStatusCode and its UnknownCode as the value that does not
    /// count as a real status.
    /// </summary>
    static private bool CheckForClubRequestFailures(string APIName, Task<Firebase.Functions.HttpsCallableResult> task, Action<ClubRequestStatusCode> onFailure, Action<string> onError)
    {
        return CheckRequestFail(APIName, task, onFailure, onError, ClubRequestStatusCode.UnknownCode);
    }
    
    /// <summary>
    /// Returns true when a callback has already been invoked for a failed task, and false when the
    /// caller should go on to read task.Result. Only faulted tasks count as failures here. For a
    /// non-enum T, any fault goes to onError with a fixed message.
    /// </summary>
    static private bool CheckRequestFail<T>(string APIName, Task<Firebase.Functions.HttpsCallableResult> task, Action<T> onFailure, Action<string> onError, T invalidCode) where T : struct, IConvertible, IComparable, IFormattable
    {
        if (!typeof(T).IsEnum)
        {
            if (task.IsFaulted)
            {
                onError("Failed for unknown reason");
                return true;
            }
        }
        else
        {
            if (task.IsFaulted)
            {
                string internalError = null;
                // Each FunctionsException message is tried as an enum member name. The first one
                // that converts to a code other than invalidCode wins and goes to onFailure.
                foreach (Exception ex in task.Exception.InnerExceptions)
                {
                    if (ex is Firebase.Functions.FunctionsException)
                    {
                        string errorMessage = ((Firebase.Functions.FunctionsException)ex).Message;
                        try
                        {
                            // The message "INTERNAL" is skipped, so it never becomes a status code
                            // and the task falls through to onError.
                            if (errorMessage != "INTERNAL")
                            {
                                T statusCode = IxsaFenExtensions.ToEnum<T>(errorMessage);
                                // A message that converts to invalidCode is not reported as a
                                // status; the loop moves on, and the fault ends in onError.
                                if (!EqualityComparer<T>.Default.Equals(statusCode, invalidCode))
                                {
                                    onFailure(statusCode);
                                    return true;
                                }
                            }
                        }
                        catch (ArgumentException e)
                        {
                            // If several messages fail to convert, the last one's text is the one
                            // kept for onError.
                            internalError = "ArgumentException: Unable to convert \"" + errorMessage + "\" to Status Code";
                            BLLogger.LogException(e);
                        }
                        catch (Exception e)
                        {
                            BLLogger.LogException(e);
                        }
                    }
                }

                // When no conversion failed, the whole exception text is reported, for example
                // "Unknown query failure: " followed by the aggregate exception.
                if (string.IsNullOrEmpty(internalError))
                {
                    onError("Unknown query failure: " + task.Exception.ToString());
                }
                else
                {
                    onError(internalError);
                }
                return true;
            }
        }
        // Reached when the task is not faulted, whatever T is.
        return false;
    }
    
    /// <summary>
    /// Sends a chat message to one user. The server replies with a two-element list: the message id
    /// at index 0 and a long timestamp at index 1. The local message object is built from those
    /// values.
    /// </summary>
    static public void SendChatToUser(string recipientId, string message, string senderName, string roomId, Action<BLChatMessage> onSuccess, Action<string> onError)
    {
        string APIName = "SendChatToUser";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        // This overwrites the "UserId" that GetDefaultData set for the signed-in user, so that
        // request carries only the recipient's id under that key.
        data["UserId"] = recipientId; //this is the recipient
        data["Message"] = message;
        data["SenderName"] = senderName;

        function.CallAsync(data).ContinueWith((task) =>
        {
            // A null Result is treated as an error too, because the reply list is indexed directly
            // below.
            if (!task.IsCompleted || task.IsFaulted || task.Result == null)
            {
                onError(APIName + " ERROR");
            }
            else
            {
                List<object> response = (List<object>)task.Result.Data;
                string messageId = (string)response[0];
                long timestamp = (long)response[1];

                // roomId is never sent to the server; it is only stored on the local message, and
                // the sender id comes from the signed-in user in GameManager.
                BLChatMessage chatMessage = new BLChatMessage(message, GameManager.Instance.userData.User.UserId, senderName, messageId, roomId, timestamp);
               
                onSuccess(chatMessage);
            }
        });

    }

    /// <summary>
    /// Same flow as SendChatToUser but addressed by club id; the signed-in user's default UserId is
    /// kept in the request.
    /// </summary>
    static public void SendChatToClub(string clubId, string message, string senderName, string roomId, Action<BLChatMessage> onSuccess, Action<string> onError)
    {
        string APIName = "SendChatToClub";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["ClubId"] = clubId;
        data["Message"] = message;
        data["SenderName"] = senderName;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (!task.IsCompleted || task.IsFaulted || task.Result == null)
            {
                onError(APIName + " ERROR");
            }
            else
            {
                List<object> response = (List<object>)task.Result.Data;
                string messageId = (string)response[0];
                long timestamp = (long)response[1];

                BLChatMessage chatMessage = new BLChatMessage(message, GameManager.Instance.userData.User.UserId, senderName, messageId, roomId, timestamp);
                
                onSuccess(chatMessage);
            }
        });
    }

    /// <summary>
    /// Sends a nudge for a game. The "UserId" passed here replaces the default one, and the reply's
    /// "TS" value is returned as a long.
    /// </summary>
    static public void NudgeGame(string userId, string gameId, Action<long> onSuccess, Action<string> onError)
    {
        string APIName = "NudgeGame";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        data["UserId"] = userId;
        data["GameId"] = gameId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (!task.IsCompleted || task.IsFaulted || task.Result == null)
            {
                onError(APIName + " ERROR");
            }
            else
            {
                Dictionary<object, object> result = (Dictionary<object, object>)task.Result.Data;
                // The cast to long assumes the SDK delivers "TS" as a 64-bit integer; any other
                // boxed type makes the cast throw inside the continuation.
                object ts = result["TS"];
                long timestamp = (long)ts;

                onSuccess(timestamp);
            }
        });

    }

    /// <summary>
    /// Reports a Facebook connection with the player's name, Facebook id and friend ids, and
    /// returns the server's "TS" timestamp.
    /// </summary>
    static public void AnnounceFBConnect(string myName, string fbid, List<string> friends, Action<long> onSuccess, Action<string> onError)
    {
        string APIName = "AnnounceFBConnect";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);

        data["Name"] = myName;
        data["FBID"] = fbid;
        // The friend list is passed as a List<string> directly, not converted through Deserialize.
        data["Friends"] = friends;
        data["ServerId"] = serverId;

        function.CallAsync(data).ContinueWith((task) =>
        {
            if (!task.IsCompleted || task.IsFaulted || task.Result == null)
            {
                onError(APIName + " ERROR");
            }
            else
            {
                Dictionary<object, object> result = (Dictionary<object, object>)task.Result.Data;
                object ts = result["TS"];
                long timestamp = (long)ts;

                onSuccess(timestamp);
            }
        });

    }

    /// <summary>
    /// Tries to claim a game from matchmaking. On success the server returns the game's detail and
    /// summary as JSON strings, which are parsed and passed on with the game id.
    /// </summary>
    static public void ClaimMatchmakingGame(string gameId, string name, Action<string, JSONObject, JSONObject> onSuccess, Action onTooLate, Action<string> onError)
    {
        string APIName = "ClaimMatchmakingGame";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["GameId"] = gameId;
        data["ServerId"] = serverId;
        data["Name"] = name;

        function.CallAsync(data).ContinueWith((task) =>
        {
            // A NotMatchmakingGame status goes to onTooLate; every other status code reaches
            // onError as its enum name.
            Action<GameRequestStatusCode> codeRequestFailure = (code) =>
            {
                if (code == GameRequestStatusCode.NotMatchmakingGame)
                    onTooLate();
                else
                    onError(code.ToString());
            };

            if (CheckRequestFail(APIName, task, codeRequestFailure, onError, GameRequestStatusCode.UnknownCode))
            {
                return;
            }
            else
            {
                Dictionary<object, object> result = (Dictionary<object, object>)task.Result.Data;

                // Both fields are JSON text; .AsObject on the parsed nodes produces the JSONObject
                // arguments for onSuccess.
                string gameDetailsJsonStr = (string)result["DetailsJson"];
                string gameJsonSummaryStr = (string)result["SummaryJson"];

                JSONObject jsonDetails = SimpleJSON.JSONNode.Parse(gameDetailsJsonStr).AsObject;
                JSONObject jsonSummary = SimpleJSON.JSONNode.Parse(gameJsonSummaryStr).AsObject;

                onSuccess(gameId, jsonDetails, jsonSummary);
            }
        });
    }

    /// <summary>
    /// Fire-and-forget notification: the continuation is empty, so neither success nor failure is
    /// reported to anyone.
    /// </summary>
    static public void DidStartPlaysomeoneNewGameAgainst(string theirUserId)
    {
        string APIName = "DidStartPlaysomeoneNewGameAgainst";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);

        data["ServerId"] = serverId;
        data["TheirUserId"] = theirUserId;

        function.CallAsync(data).ContinueWith((task) =>
        {
        });
    }

    /// <summary>
    /// Fire-and-forget feedback submission. Null or empty arguments are left out of the request
    /// instead of being sent as empty values.
    /// </summary>
    static public void SubmitFeedback(string username, string email, string feedback, string gameId)
    {
        string APIName = "SubmitFeedback";
        var functions = Firebase.Functions.FirebaseFunctions.DefaultInstance;
        var function = functions.GetHttpsCallable(APIName);

        var data = GetDefaultData(APIName);
        data["ServerId"] = serverId;
        if (!string.IsNullOrEmpty(username))
            data["UserName"] = username;
        if (!string.IsNullOrEmpty(email))
            data["Email"] = email;
        if (!string.IsNullOrEmpty(feedback))
            data["Feedback"] = feedback;
        if (!string.IsNullOrEmpty(gameId))
            data["GameId"] = gameId;

        function.CallAsync(data).ContinueWith((task) =>
        {
        });
    }

    /// <summary>
    /// Converts one SimpleJSON node into plain types the callable SDK can send: null, double,
    /// string, bool, Dictionary&lt;string, object&gt; or List&lt;object&gt;. Objects and arrays
    /// recurse through Deserialize.
    /// </summary>
    static public object Convert(JSONNode node)
    {
        if (node.IsNull)
        {
            return null;
        }
        else if (node.IsArray)
        {
            return Deserialize(node.AsArray);
        }
        else if (node.IsNumber)
        {
            // Every number becomes a double, so an integer such as 5 is sent as 5.0.
            return node.AsDouble;
        }
        else if (node.IsObject)
        {
            return Deserialize(node.AsObject);
        }
        else if (node.IsString)
        {
            // This exact string is replaced by the database ServerValue.Timestamp placeholder, so
            // a JSON field can ask for server-side time.
            if (node.Value == "ServerValue.Timestamp")
                return ServerValue.Timestamp;
            else
                return node.Value;
        }
        else if (node.IsBoolean)
        {
            return node.AsBool;
        }
        // Any node kind not matched above is dropped as null.
        return null;
    }

    /// <summary>
    /// Builds an end-turn notification payload from a game summary: the sender, the opponent as
    /// receiver and the last played word.
    /// </summary>
    static public Dictionary<string, object> GetEndTurnNotif(string userId, JSONObject summary)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        dict.Add("senderId", userId);
        // If userId equals P1User the receiver is P2User, otherwise P1User. For example, sender P2
        // gives receiver P1, and so does a userId that matches neither player.
        dict.Add("receiverId", userId == summary["P1User"] ? summary["P2User"].Value : summary["P1User"].Value);
        dict.Add("playedWord", summary["LastPlayedWord"].Value);

        return dict;
    }

    /// <summary>
    /// Converts each value of a JSON object with Convert into a new dictionary that keeps the same
    /// keys.
    /// </summary>
    static public Dictionary<string, object> Deserialize(JSONObject obj)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        foreach (KeyValuePair<string, JSONNode> entry in obj)
        {
            dict[entry.Key] = Convert(entry.Value);
        }

        return dict;
    }

    /// <summary>
    /// Converts each element of a JSON array with Convert, keeping the original order.
    /// </summary>
    static public List<object> Deserialize(JSONArray obj)
    {
        List<object> list = new List<object>();
        foreach (JSONNode entry in obj)
        {
            list.Add(Convert(entry));
        }

        return list;
    }

    /// <summary>
    /// Changes the given dictionary in place and returns the same instance, replacing any existing
    /// "Timestamp" with the server-time placeholder.
    /// </summary>
    static public Dictionary<string, object> AddTimestamp(Dictionary<string, object> obj)
    {
        obj["Timestamp"] = ServerValue.Timestamp;
        return obj;
    }

    /// <summary>
    /// A lock failure is a faulted task with at least one FunctionsException whose message is
    /// "Unavailable" or the name of GameRequestStatusCode.UnableToGetLockFailure. Only these cases
    /// trigger the retry loops above.
    /// </summary>
    static private bool IsLockFailure(Task<Firebase.Functions.HttpsCallableResult> task)
    {
        if (task.IsFaulted && task.Exception != null && task.Exception.InnerExceptions != null)
        {
            foreach (Exception ex in task.Exception.InnerExceptions)
            {
                if (ex is Firebase.Functions.FunctionsException)
                {
                    string errorMessage = ((Firebase.Functions.FunctionsException)ex).Message;
                    if (errorMessage == "Unavailable" || errorMessage == GameRequestStatusCode.UnableToGetLockFailure.ToString())
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
