/*
 * Wraps the Firebase Realtime Database for the game: user records and presence, game boards and
 * game states, matchmaking, configs, clubs, chat and live listeners. Two roots are used.
 * rootReference is the database root and serves the shared users and ServerInformation nodes.
 * reference points at the child named by dbPrefix and serves per-server data, so updateServer or
 * updateReference must run before any method that reads reference. Most calls start an
 * asynchronous read or write and report through callbacks from a ContinueWith continuation,
 * turning snapshots into raw JSON through GetRawJson and often parsing it with SimpleJSON. Name
 * changes, matchmaking claims, archiving and club mutations are forwarded to
 * FirebaseFunctionsManager instead of being written here.
 */
using Firebase.Database;
using Firebase.Unity.Editor;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Firebase;

/// <summary>
/// A plain object rather than a MonoBehaviour; constructing one applies the editor database
/// configuration straight away.
/// </summary>
public class FirebaseDatabaseManager {
    
    /// <summary>
    /// Cached database root. It is public and settable, so a value assigned here is what
    /// rootReference returns instead of the default instance's root.
    /// </summary>
    public DatabaseReference _rootReference;
    /// <summary>
    /// Name of the per-server child under the root; updateServer sets it and updateReference reads
    /// it to rebuild reference.
    /// </summary>
    public string dbPrefix = string.Empty;
    private int CLUB_MEMBER_LIMIT = 50;
    
    /// <summary>
    /// Fetches FirebaseDatabase.DefaultInstance.RootReference on first access and reuses it
    /// afterwards, so the default app must be usable by the time any method touches the shared
    /// nodes.
    /// </summary>
    public DatabaseReference rootReference {
        get {
            if (_rootReference == null) {
                _rootReference = FirebaseDatabase.DefaultInstance.RootReference;
            }
            return _rootReference;
        }
    }
    /// <summary>
    /// Root of the current server's data, root/dbPrefix. It stays null until updateReference runs,
    /// so game, club, chat, config and listener methods that start from it throw a
    /// NullReferenceException if called before a server is chosen.
    /// </summary>
    public DatabaseReference reference;
    /// <summary>
    /// Tracks whether this manager last put the default database online; ChangeDatabase flips it
    /// and InitializeFirebase resets it to true.
    /// </summary>
    public bool databaseActive;

    /// <summary>
    /// Editor configuration is applied at construction, before any query can be built from this
    /// instance.
    /// </summary>
    public FirebaseDatabaseManager() {
        InitializeFirebase();
    }

    /// <summary>
    /// Picks connection settings for the environment returned by GameManager.GetFirebaseInstance.
    /// For each of the two recognised environments it sets the database URL and service-account
    /// credentials on FirebaseApp.DefaultInstance. Any other environment only logs an error and
    /// leaves the default app as it was, but databaseActive is still set to true first.
    /// </summary>
    public void InitializeFirebase() {
        databaseActive = true;
        var env = GameManager.GetFirebaseInstance();
        if (env == FirebaseInstanceEnum.ReleaseIxsaFen) {
            FirebaseEditorExtensions.SetEditorDatabaseUrl(
                FirebaseApp.DefaultInstance, "https://release-db.example/");
            FirebaseEditorExtensions.SetEditorP12FileName(
                FirebaseApp.DefaultInstance, "<RELEASE_P12_FILE>");
            FirebaseEditorExtensions.SetEditorServiceAccountEmail(
                FirebaseApp.DefaultInstance, "editor-service@release-project.example");
            FirebaseEditorExtensions.SetEditorP12Password(
                FirebaseApp.DefaultInstance, "<P12_PASSWORD>");
        } else if (env == FirebaseInstanceEnum.StagingBlDev) {
            FirebaseEditorExtensions.SetEditorDatabaseUrl(
                FirebaseApp.DefaultInstance, "https://staging-db.example/");
            FirebaseEditorExtensions.SetEditorP12FileName(
                FirebaseApp.DefaultInstance, "<STAGING_P12_FILE>");
            FirebaseEditorExtensions.SetEditorServiceAccountEmail(
                FirebaseApp.DefaultInstance, "editor-service@staging-project.example");
            FirebaseEditorExtensions.SetEditorP12Password(
                FirebaseApp.DefaultInstance, "<P12_PASSWORD>");
        } else {
            BLLogger.LogError("Firebase config not set up here!");
        }
    }

    /// <summary>
    /// Rebuilds reference from dbPrefix and publishes the same prefix to FirebaseFunctionsManager
    /// as its serverId. The serverId is assigned before DoPendingServerIdAction runs, so whatever
    /// that call executes already sees the new id.
    /// </summary>
    public void updateReference() {
        reference = rootReference.Child(dbPrefix);
        FirebaseFunctionsManager.serverId = dbPrefix;
        FirebaseFunctionsManager.DoPendingServerIdAction();
    }

    /// <summary>
    /// Entry point for switching servers: copies the server's databasePrefix and rebuilds
    /// reference, so calls made afterwards read and write under the new prefix. Listeners attached
    /// earlier stay on the query objects of their old paths.
    /// </summary>
    public void updateServer(ServerInformation serverInfo) {
        dbPrefix = serverInfo.databasePrefix;
        updateReference();
    }

    /// <summary>
    /// Reads the shared ServerInformation node from the database root, not from reference, so it
    /// works before any server is selected. Success passes the raw JSON, which is an empty string
    /// when the node is missing. There is no failure callback; a faulted read is only logged.
    /// </summary>
    public void DownloadServerInformation(Action<string> _onSuccess) {
        rootReference.Child("ServerInformation").GetValueAsync().ContinueWith(task => {
            // IsCompleted is also true for faulted tasks, so the IsFaulted test is what separates
            // success from failure here.
            if (task.IsCompleted && !task.IsFaulted) {
                string resultString = GetRawJson(task);
                _onSuccess(resultString);
            } else if (task.IsFaulted) {
                BLLogger.LogError("Downloading the game Server Info FAILED");
            }
        });
    }

    /// <summary>
    /// Toggles the shared FirebaseDatabase.DefaultInstance connection between offline and online.
    /// Every listener and query on that instance is affected, not only those created by this
    /// manager.
    /// </summary>
    public void ChangeDatabase() {
        if (databaseActive) {
            databaseActive = false;
            FirebaseDatabase.DefaultInstance.GoOffline();
        } else {
            databaseActive = true;
            FirebaseDatabase.DefaultInstance.GoOnline();
        }
    }

    /// <summary>
    /// Marks the user online and records which game they are watching. Only the three listed
    /// children are merged into users/&lt;id&gt;; other fields of the user node are kept.
    /// </summary>
    public void UpdateLoginTimeStamp(string _userId, string gameId) {
        Dictionary<string, object> updates = new Dictionary<string, object>();

        // ServerValue.Timestamp is a placeholder the server replaces with its own time on write,
        // so the device clock plays no part.
        updates["loginTime"] = ServerValue.Timestamp;
        updates["onlineState"] = true;
        updates["currentlyWatching"] = gameId;

        // The OnDisconnect handlers are registered on the server before the update. If the client
        // connection drops, the server itself resets onlineState to false and currentlyWatching to
        // the boolean false. UpdateSetOffline writes an empty string for currentlyWatching
        // instead, so readers can see either value meaning no game.
        rootReference.Child("users").Child(_userId).Child("onlineState").OnDisconnect().SetValue(false);
        rootReference.Child("users").Child(_userId).Child("currentlyWatching").OnDisconnect().SetValue(false);

        rootReference.Child("users").Child(_userId).UpdateChildrenAsync(updates).ContinueWith(task => {
            if (task.IsFaulted) {
            } else {
            }
        });
    }

    /// <summary>
    /// Explicit counterpart of UpdateLoginTimeStamp: writes the offline values directly and leaves
    /// the OnDisconnect handlers registered there in place.
    /// </summary>
    public void UpdateSetOffline(string _userId) {
        Dictionary<string, object> updates = new Dictionary<string, object>();

        updates["onlineState"] = false;
        updates["currentlyWatching"] = string.Empty;

        rootReference.Child("users").Child(_userId).UpdateChildrenAsync(updates).ContinueWith(task => {
            if (task.IsFaulted) {
            } else {
            }
        });
    }

    /// <summary>
    /// onComplete runs only when the merge succeeds; a failed write ends without any callback.
    /// </summary>
    public void UpdateFBID(string _userId, string _fbid, Action onComplete) {
        Dictionary<string, object> updates = new Dictionary<string, object>();

        updates["FBID"] = _fbid;

        rootReference.Child("users").Child(_userId).UpdateChildrenAsync(updates).ContinueWith(task => {
            if (!task.IsCompleted || task.IsFaulted) {
                //Fail to update FBID
            } else {
                onComplete();
            }
        });
    }
    
    /// <summary>
    /// Writes the profile URL and its cache key in one merge so both change together; onComplete
    /// runs only on success.
    /// </summary>
    public void UpdateProfileURL(string _userId, string profileURL, string profileCacheKey, Action onComplete) {
        Dictionary<string, object> updates = new Dictionary<string, object>();

        updates["ProfileURL"] = profileURL;
        updates["ProfileCacheKey"] = profileCacheKey;

        rootReference.Child("users").Child(_userId).UpdateChildrenAsync(updates).ContinueWith(task => {
            if (task.IsCompleted && !task.IsFaulted) {
                onComplete();
            } else {
            }
        });
    }

    /// <summary>
    /// Same pattern as UpdateFBID: a single-field merge with onComplete only on success.
    /// </summary>
    public void UpdateFBName(string _userId, string fbName, Action onComplete) {
        Dictionary<string, object> updates = new Dictionary<string, object>();

        updates["FBName"] = fbName;

        rootReference.Child("users").Child(_userId).UpdateChildrenAsync(updates).ContinueWith(task => {
            if (task.IsCompleted && !task.IsFaulted) {
                onComplete();
            } else {
            }
        });
    }

    /// <summary>
    /// Overwrites only currentlyWatching, leaving onlineState and loginTime as they are.
    /// </summary>
    public void UpdateCurrentlyWatching(string _userId, string _gameId) {
        Dictionary<string, object> updates = new Dictionary<string, object>();

        updates["currentlyWatching"] = _gameId;

        rootReference.Child("users").Child(_userId).UpdateChildrenAsync(updates).ContinueWith(task => {
            if (task.IsFaulted) {
            } else {
            }
        });
    }

    /// <summary>
    /// Queries users ordered by userName and filtered to an exact match; any returned data means
    /// the name is taken. The match is exact string equality, so names that differ only in case
    /// count as different.
    /// </summary>
    public void CheckIfUserNameExists(string _userName, Action<bool> onSuccess, Action onFail) {
        rootReference.Child("users").OrderByChild("userName").EqualTo(_userName)
            .GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    onFail();
                } else if (task.IsCompleted) {
                    string resultString = GetRawJson(task);
                    onSuccess(!string.IsNullOrEmpty(resultString));
                }
            });
    }

    /// <summary>
    /// Reads the user node directly by id. An empty result means no record exists and onNewAccount
    /// runs; otherwise the raw JSON of the existing record goes to onExistingAccount. onFail
    /// receives a message and an empty second argument.
    /// </summary>
    public void CheckDefaultData(string _userId, Action onNewAccount, Action<string> onExistingAccount, Action<string, string> onFail) {
        rootReference.Child("users").Child(_userId)
            .GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    onFail("something when wrong when checking for userName", string.Empty);
                } else if (task.IsCompleted) {
                    string resultString = GetRawJson(task);
                    if (string.IsNullOrEmpty(resultString)) {
                        onNewAccount();
                    } else {
                        onExistingAccount(resultString);
                    }
                }
            });
    }

    /// <summary>
    /// Creates the user's default record only when none exists. It first reads users/&lt;id&gt; and
    /// writes userName, displayName and PlaySomeoneNewValue only if that read came back empty. An
    /// existing record is left untouched and still reports success with the id. The read and the
    /// write are two separate steps, not a transaction.
    /// </summary>
    public void SetDefaultData(string _userId, string _userName, string _displayName, Action<string> onSuccess, Action<string, string> onFail) {
        Dictionary<string, object> childUpdates = new Dictionary<string, object>();
        childUpdates["userName"] = _userName;
        childUpdates["displayName"] = _displayName;
        // -1 is the initial PlaySomeoneNewValue for a freshly created record.
        childUpdates["PlaySomeoneNewValue"] = -1;

        // This try only covers building and starting the read; exceptions thrown later inside the
        // continuations are not caught by it.
        try {
            rootReference.Child("users").Child(_userId)
                .GetValueAsync().ContinueWith(task => {
                    if (task.IsFaulted) {
                        onFail("something when wrong when checking for userName", string.Empty);
                    } else if (task.IsCompleted) {
                        string resultString = GetRawJson(task);
                        if (string.IsNullOrEmpty(resultString)) {
                            rootReference.Child("users").Child(_userId).UpdateChildrenAsync(childUpdates).ContinueWith(task1 => {
                                if (task1.IsFaulted) {
                                    onFail("Default user data not set", string.Empty);
                                } else if (task1.IsCompleted) {
                                    onSuccess(_userId);
                                } else {
                                    onFail("Task didn't complete", string.Empty);
                                }
                            });
                        } else {
                            onSuccess(_userId);
                        }
                    }
                });
        } catch (Exception ex) {
            onFail(ex.ToString(), _userId);
        }
    }

    /// <summary>
    /// Returns the raw JSON of gameBoards/&lt;boardId&gt; under the current server; an empty string
    /// means the board has no data.
    /// </summary>
    public void GetGameBoardState(string _boardId, Action<string> _onSuccess, Action _onFail) {
        reference.Child("gameBoards").Child(_boardId)
            .GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    _onFail();
                } else if (task.IsCompleted) {
                    string resultString = GetRawJson(task);
                    _onSuccess(resultString);
                }
            });
    }

    /// <summary>
    /// Each board change is stored as its own child keyed by _changeId, holding row, column and
    /// tileType as strings. Writing the same change id again overwrites those three fields.
    /// </summary>
    public void UpdateGameBoardState(string _boardId, string _changeId, string _row, string _column, string _type, Action _onSuccess, Action _onFail) {
        Dictionary<string, object> update = new Dictionary<string, object>() {
            { "row", _row },
            { "column", _column },
            { "tileType", _type }
        };

        reference.Child("gameBoards").Child(_boardId).Child(_changeId).UpdateChildrenAsync(update).ContinueWith(task => {
            if (task.IsFaulted) {
                _onFail();
            } else if (task.IsCompleted) {
                _onSuccess();
            }
        });
    }

    /// <summary>
    /// Fetches up to numberOfUsers users whose PlaySomeoneNewValue is at least a start value from
    /// PlaySomeoneNewManager, in ascending order of that value. For example, with a start of 0.4
    /// and a limit of 3, users valued 0.41, 0.5 and 0.77 are returned and one valued 0.2 is not.
    /// The raw JSON object keyed by user id goes to _onSuccess.
    /// </summary>
    public void GetSomeRandomUsers(int numberOfUsers, Action<string> _onSuccess, Action<string> _onFail) {
        
        float randomStartAt = PlaySomeoneNewManager.GetRandomValueForRead();
        
        rootReference.Child("users").OrderByChild("PlaySomeoneNewValue").StartAt(randomStartAt).LimitToFirst(numberOfUsers).GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted) {
                _onFail(string.Empty);
            } else if (task.IsCompleted) {
                string resultString = GetRawJson(task);
                _onSuccess(resultString);
            }
        });
    }

    /// <summary>
    /// Raw JSON of one user node; an empty string means the id has no record.
    /// </summary>
    public void GetUserProfileById(string _userId, Action<string> _onSuccess, Action<string> _onFail) {
        rootReference.Child("users").Child(_userId)
            .GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    _onFail("Get User Profile fail");
                } else if (task.IsCompleted) {
                    string resultString = GetRawJson(task);
                    _onSuccess(resultString);
                }
            });
    }

    /// <summary>
    /// Resolves a user name in two steps. First it queries the shared users node for an exact
    /// userName match, and no match yields _onSuccess(null). Then it checks that the found id also
    /// has a UserStates/UserSummary entry under the current server. Only then does it pass the raw
    /// query JSON, an object keyed by user id, to _onSuccess; a missing summary also yields null.
    /// </summary>
    public void GetUserProfileByName(string _userName, Action<string> _onSuccess, Action<string> _onFail) {
        rootReference.Child("users").OrderByChild("userName").EqualTo(_userName)
            .GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    _onFail("Failed to check username");
                } else if (task.IsCompleted) {
                    string resultString = GetRawJson(task);
                    if (string.IsNullOrEmpty(resultString)) {
                        _onSuccess(null); //userId was not found for given userName
                        return;
                    }

                    var resultObject = JSONNode.Parse(resultString) as JSONObject;

                    string existingUserId = null;
                    // If several users share the name, the loop ends holding the last key
                    // iterated.
                    foreach (var user in resultObject) {
                        existingUserId = user.Key; //should only be one item in the collection because we queried for the userName
                    }
                    if (string.IsNullOrEmpty(existingUserId)) {
                        _onSuccess(null); //userId was not found for given userName
                        return;
                    }

                    //need to be sure the user actually exists on the userState table before we attempt anything else
                    reference.Child("UserStates").Child("UserSummary").Child(existingUserId)
                        .GetValueAsync().ContinueWith(task2 => {
                            if (task2.IsFaulted) {
                                _onFail("Failed to check username");
                            } else if (task2.IsCompleted) {
                                // A null snapshot value means the summary node does not exist.
                                if (task2.Result == null || task2.Result.Value == null) {
                                    _onSuccess(null); //userId was not found for given userName
                                } else {
                                    // The payload is the users query result from the first step,
                                    // not the summary that was just read.
                                    _onSuccess(resultString);
                                }
                            }
                        });
                }
            });
    }
    
    /// <summary>
    /// Maps FBID values to user ids under the current server. One query per FBID runs in parallel
    /// against UserStates/UserSummary ordered by FBID, and a single continuation merges every match
    /// into one dictionary. For input ["a","b"] where only "a" matches user u1, the result is {"a":
    /// "u1"}; FBIDs without a match are simply absent.
    /// </summary>
    public void LookupUserIdForFBIDs(List<string> fbids, Action<Dictionary<string, string>> onGotIds) {
        Dictionary<string, string> retval = new Dictionary<string, string>();
        List<Task<DataSnapshot>> allTasks = new List<Task<DataSnapshot>>();

        foreach (var fbid in fbids) {
            Task<DataSnapshot> task = reference.Child("UserStates").Child("UserSummary").OrderByChild("FBID")
                .EqualTo(fbid).GetValueAsync();
            allTasks.Add(task);
        }

        // Task.Factory.ContinueWhenAll rejects an empty task array, so an empty input list answers
        // at once with an empty dictionary.
        if (allTasks.Count == 0) {
            onGotIds(retval);
            return;
        }

        // The continuation runs once after every query has finished, whether it succeeded or
        // faulted.
        Task.Factory.ContinueWhenAll(allTasks.ToArray(), results => {
            foreach (Task<DataSnapshot> task in results) {
                // Per-task try: reading Result of a faulted task throws, and Add throws on a
                // duplicate FBID key, for example when the same FBID appears twice in the input.
                // Either case is logged and the loop moves on to the next task, keeping what was
                // already collected.
                try {
                    var result = GetRawJson(task);
                    if (!string.IsNullOrEmpty(result)) {
                        var rootNode = JSONNode.Parse(result) as JSONObject;
                        foreach (var child in rootNode) {
                            var childValue = child.Value.AsObject;
                            string childFbid = childValue["FBID"];
                            string childUserId = child.Key;
                            retval.Add(childFbid, childUserId);
                        }
                    }
                } catch (Exception ex) {
                    BLLogger.LogException(ex);
                }
            }
            onGotIds(retval);
        });
    }

    /// <summary>
    /// Stores the token as a key under users/&lt;id&gt;/Tokens with a server timestamp as its
    /// value, so a user can hold several tokens at once. The write is skipped when the messaging
    /// manager's stored firebaseToken is empty; that check looks at the stored token, not at the
    /// token argument.
    /// </summary>
    public void registerToken(string _userId, string token) {
        if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.firebaseToken != string.Empty) {
            Dictionary<string, object> update = new Dictionary<string, object>() {
                { token, ServerValue.Timestamp }
            };
            rootReference.Child("users").Child(_userId).Child("Tokens").UpdateChildrenAsync(update).ContinueWith(task => {
                if (task.IsFaulted) {
                } else if (task.IsCompleted) {
                }
            });
        }
    }

    /// <summary>
    /// Writing null for the token key removes that child within the same merge-style update.
    /// </summary>
    public void unregisterToken(string _userId, string token) {
        if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.firebaseToken != string.Empty) {
            Dictionary<string, object> update = new Dictionary<string, object>() {
                { token, null }
            };
            rootReference.Child("users").Child(_userId).Child("Tokens").UpdateChildrenAsync(update).ContinueWith(task => {
                if (task.IsFaulted) {
                } else if (task.IsCompleted) {
                }
            });
        }
    }

    /// <summary>
    /// Sets the value GetSomeRandomUsers orders by; a failed write reaches onFail with a fixed
    /// message.
    /// </summary>
    public void UpdatePlaySomeoneNewValue(string _userId, float playSomeoneNewValue, Action onSuccess, Action<string> onFail) {
        Dictionary<string, object> update = new Dictionary<string, object>() {
            { "PlaySomeoneNewValue", playSomeoneNewValue }
        };
        rootReference.Child("users").Child(_userId).UpdateChildrenAsync(update).ContinueWith(task => {
            if (task.IsFaulted) {
                onFail("UpdatePlaySomeoneNewValue failed");
            } else if (task.IsCompleted) {
                onSuccess();
            }
        });
    }

    /// <summary>
    /// Runs a transaction on playersWaiting that inspects the current value and then aborts in both
    /// branches, so nothing is ever written. _onSuccess is called when the node holds a dictionary
    /// and _onFail otherwise. Both are called from inside the transaction handler, and the Task
    /// returned by RunTransaction is not observed.
    /// </summary>
    public void StartGameWithRandom(string _gameData, string _userId, Action<string> _onSuccess, Action<string> _onFail) {
        reference.Child("playersWaiting").RunTransaction(mutableData => {
            Dictionary<string, object> playersWaiting = mutableData.Value as Dictionary<string, object>;
            if (playersWaiting != null) {
                foreach (var player in playersWaiting) {
                }
                _onSuccess("success");
                return TransactionResult.Abort();
            } else {
                _onFail("fail");
                return TransactionResult.Abort();
            }
        });
    }
    
    
    /// <summary>
    /// Downloads ConfigVersions entries for a mixed list of keys while keeping the list's order.
    /// retval is first filled with the keys themselves. Each string key gets a parallel read whose
    /// task is mapped to its key and position, and when all reads finish each result replaces the
    /// key at that position. For keys ["A", 5, "B"], reads run for A at index 0 and B at index 2,
    /// giving [configA, 5, configB].
    /// </summary>
    public void DownloadConfigs(JSONArray configKeys, Action<JSONArray> _onSuccess, Action<string> _onFail) {
        var retval = new JSONArray();

        var allTasks = new List<Task<DataSnapshot>>();
        var queryLookup = new Dictionary<Task<DataSnapshot>, Tuple<string, int>>();

        var i = 0;
        // i counts every key, strings or not, so the stored index matches the key's position in
        // retval.
        foreach (JSONNode key in configKeys) {
            retval.Add(key);
            if (key.IsString) {
                string query = key; //the key of the node under ConfigVersions
                var task = reference.Child("ConfigVersions").Child(query).GetValueAsync();
                allTasks.Add(task);
                queryLookup.Add(task, new Tuple<string, int>(query, i));
            }
            i ++;
        }

        Task.Factory.ContinueWhenAll(allTasks.ToArray(), results => {
            foreach (Task<DataSnapshot> result in results) {
                // The first unfinished or faulted read reports its key and stops; _onSuccess is
                // then not called, even if other reads succeeded.
                if (result.IsFaulted || !result.IsCompleted) {
                    _onFail("Unable to load config version: " + queryLookup[result].Item1);
                    return;
                }
                var rawJson = GetRawJson(result);
                var configJson = new JSONObject();
                // A missing config node yields an empty JSONObject in its slot rather than leaving
                // the key string there.
                if (!string.IsNullOrEmpty(rawJson)) {
                    configJson = JSONNode.Parse(rawJson) as JSONObject;
                }
                var configLookupIndex = queryLookup[result].Item2;
                retval[configLookupIndex] = configJson;
            }
            _onSuccess(retval);
        });
    }
    
    #region helper functions for deserializing response data ----
    /// <summary>
    /// Turns a SimpleJSON node into plain values Firebase accepts in writes. Objects become
    /// Dictionary&lt;string, object&gt; and arrays become List&lt;object&gt;, both through the
    /// deserialize overloads. Numbers become double, booleans bool, and strings stay strings. A
    /// node matching none of these checks becomes null.
    /// </summary>
    public object convert(JSONNode node) {
        if (node.IsNull) {
            return null;
        }

        if (node.IsArray) {
            return deserialize(node.AsArray);
        }

        if (node.IsNumber) {
            return (double)node;
        }

        if (node.IsObject) {
            return deserialize(node.AsObject);
        }

        if (node.IsString) {
            // The literal string "ServerValue.Timestamp" is swapped for the real server timestamp
            // placeholder, letting JSON built on the client ask for a server-side time.
            if (node.Value == "ServerValue.Timestamp") {
                return ServerValue.Timestamp;
            }
            return node.Value;
        }

        if (node.IsBoolean) {
            return node.AsBool;
        }

        return null;
    }
    
    /// <summary>
    /// Builds the payload for an end-of-turn notification, in which the receiver is the other
    /// player of the game summary. With userId "u1", P1User "u1" and P2User "u2", receiverId is
    /// "u2". Any userId other than P1User, including one matching neither player, gives P1User.
    /// </summary>
    public Dictionary<string, object> GetEndTurnNotif(string userId, JSONObject summary) {
        Dictionary<string, object> jsObj = new Dictionary<string, object>() {
            { "senderId", userId },
            { "receiverId", (userId == summary["P1User"] ? summary["P2User"].Value : summary["P1User"].Value) },
            { "playedWord", summary["LastPlayedWord"].Value }
        };
        return jsObj;
    }
    
    /// <summary>
    /// Object overload: converts every member value through convert, which calls back into these
    /// overloads for nested objects and arrays.
    /// </summary>
    public Dictionary<string, object> deserialize(JSONObject obj) {
        Dictionary<string, object> retval = new Dictionary<string, object>();
        foreach (KeyValuePair<string, JSONNode> kV in obj) {
            retval[kV.Key] = convert(kV.Value);
        }
        return retval;
    }
    /// <summary>
    /// Array overload: keeps element order and converts each element the same way.
    /// </summary>
    public List<object> deserialize(JSONArray obj) {
        List<object> retval = new List<object>();
        foreach (JSONNode node in obj) {
            retval.Add(convert(node));
        }
        return retval;
    }
    /// <summary>
    /// Mutates the dictionary passed in and returns that same instance, with a Timestamp key set to
    /// the server timestamp placeholder.
    /// </summary>
    public Dictionary<string, object> addTimestamp(Dictionary<string, object> obj) {
        obj["Timestamp"] = ServerValue.Timestamp;
        return obj;
    }
    
    #endregion ----
    
    /// <summary>
    /// Reads every game summary of a user under the current server. A missing node yields an empty
    /// JSONObject rather than null, so the callback can iterate the result directly.
    /// </summary>
    public void DownloadUserGameSummaries(string _userId, Action<JSONObject> _onSuccess, Action<string> _onFail) {
        reference.Child("UserGameStates").Child(_userId).Child("GameSummary").GetValueAsync().ContinueWith(taskDownload => {
            if (taskDownload.IsFaulted) {
                _onFail("Fail to download games");
            } else if (taskDownload.IsCompleted) {
                string gameBoardResult = GetRawJson(taskDownload);
                JSONObject resultObject;
                if (!string.IsNullOrEmpty(gameBoardResult)) {
                    resultObject = JSONNode.Parse(gameBoardResult) as JSONObject;
                } else {
                    resultObject = new JSONObject();
                }
                _onSuccess(resultObject);
            }
        });
    }
    
    /// <summary>
    /// Same as DownloadUserGameSummaries but one level higher, returning the user's whole
    /// UserGameStates node with summaries and details together.
    /// </summary>
    public void DownloadUserGames(string _userId, Action<JSONObject> _onSuccess, Action<string> _onFail) {
        reference.Child("UserGameStates").Child(_userId).GetValueAsync().ContinueWith(taskDownload => {
            if (taskDownload.IsFaulted) {
                _onFail("Fail to download games");
            } else if (taskDownload.IsCompleted) {
                string gameBoardResult = GetRawJson(taskDownload);
                JSONObject resultObject;
                if (!string.IsNullOrEmpty(gameBoardResult)) {
                    resultObject = JSONNode.Parse(gameBoardResult) as JSONObject;
                } else {
                    resultObject = new JSONObject();
                }
                _onSuccess(resultObject);
            }
        });
    }

    /// <summary>
    /// Fetches the current user's summary and detail for one game in sequence; the detail read
    /// starts only after the summary read finishes. Both raw strings go to _onSuccess together,
    /// each empty when its node is missing. If either read faults, no callback runs. The user id
    /// comes from GameManager at call time, not from a parameter.
    /// </summary>
    public void DownloadGame(string gameId, Action<string, string> _onSuccess) {
        
        string userId = GameManager.Instance.userData.serverUser.UserId;
        reference.Child("UserGameStates").Child(userId).Child("GameSummary").Child(gameId).GetValueAsync().ContinueWith(gameSummary => {
            if (gameSummary.IsFaulted) {
            } else if (gameSummary.IsCompleted) {
                reference.Child("UserGameStates").Child(userId).Child("GameDetail").Child(gameId).GetValueAsync().ContinueWith(gameDetail => {
                    if (gameDetail.IsFaulted) {
                    } else if (gameDetail.IsCompleted) {
                        string gameSummaryRawJson = GetRawJson(gameSummary);
                        string gameDetailRawJson = GetRawJson(gameDetail);
                        _onSuccess(gameSummaryRawJson, gameDetailRawJson);
                    }
                });
            }
        });
    }
    
    /// <summary>
    /// Loads the current user's detail for one game, and a missing node is reported through _onFail
    /// rather than as an empty object. Exceptions thrown by _onSuccess are caught, logged and shown
    /// in a popup. Closing that popup clears MainPage's game-loading flag if the page is active, so
    /// the page can start another load.
    /// </summary>
    public void DownloadGameDetail(string _gameId, Action<JSONObject> _onSuccess, Action<string> _onFail) {
        var userId = GameManager.Instance.userData.serverUser.UserId;
        reference.Child("UserGameStates")
            .Child(userId)
            .Child("GameDetail")
            .Child(_gameId)
            .GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    _onFail("Fail to download game turn data");
                } else if (task.IsCompleted) {
                    var snapShot = task.Result;
                    // GetRawJsonValue returns null for an absent node, the same case that
                    // GetRawJson would turn into an empty string.
                    if (snapShot == null || snapShot.GetRawJsonValue() == null) {
                        _onFail("Game wasn't found for my user_id");
                        return;
                    }

                    var jsonNode = JSONNode.Parse(GetRawJson(task));
                    var validationObject = jsonNode as JSONObject;
                    try {
                        _onSuccess(validationObject);
                    } catch (Exception ex) {
                        BLLogger.LogException(ex);
                        UIManager.Instance.OpenInformationPopup("ERROR LOADING GAME!", ex.ToString(), () => {
                            //Recover from busted load game state
                            UIManager.Instance.DoIfActive<MainPage>(page => {
                                page.setIsGameAlreadyLoading(false);
                            });
                        }, true);
                    }
                }
            });
    }
    
    /// <summary>
    /// Loads UserStates/UserDetail for a user. Unlike the game summary downloads, a missing node
    /// passes null to _onSuccess. An exception thrown by the callback is logged and shown in a
    /// popup with no escape that asks for a restart.
    /// </summary>
    public void DownloadUserDetail(string _userId, Action<JSONObject> _onSuccess, Action<string> _onFail) {
        reference.Child("UserStates")
            .Child("UserDetail")
            .Child(_userId)
            .GetValueAsync().ContinueWith(task => {
                if (task.IsFaulted) {
                    _onFail("Fail to download game turn data");
                } else if (task.IsCompleted) {
                    string resultString = GetRawJson(task);
                    JSONObject resultObject = null;
                    if (!string.IsNullOrEmpty(resultString)) {
                        resultObject = JSONNode.Parse(resultString) as JSONObject;
                    }

                    try {
                        _onSuccess(resultObject);
                    } catch (Exception ex) {
                        BLLogger.LogException(ex);
                        UIManager.Instance.OpenNoEscapePopupWithError("ERROR LOADING PLAYER!", "Please restart the app and try again.", ex.ToString(), true);
                    }
                }
            });
    }

    /// <summary>
    /// Name changes go through FirebaseFunctionsManager rather than a direct write here.
    /// </summary>
    public void UpdateUserName(string username, string _displayName, Action _onSuccess, Action<string> _onFail) {
        FirebaseFunctionsManager.UpdateUserName(username, _displayName, _onSuccess, _onFail, 3);
    }

    /// <summary>
    /// Raw JSON of the whole MatchmakingQueue node under the current server, or an empty string
    /// when the node is missing.
    /// </summary>
    public void DownloadMatchmakingQueue(Action<string> _onSuccess, Action<string> _onFailure) {
        var queryResult = reference.Child("MatchmakingQueue").GetValueAsync().ContinueWith(queue => {
            if (queue.IsFaulted) {
                _onFailure("Downloading matchmakingQueue failed");
            } else if (queue.IsCompleted) {
                string resultString = GetRawJson(queue);
                _onSuccess(resultString);
            }
        });
    }
    
    public void ClaimMatchmakingGame(string gameId, string name, Action<string, JSONObject, JSONObject> _onSuccess, Action _onTooLate, Action<string> _onFailure) {
        FirebaseFunctionsManager.ClaimMatchmakingGame(gameId, name, _onSuccess, _onTooLate, _onFailure);
    }
    
    /// <summary>
    /// Requests deletion of a user's games by writing a server timestamp at
    /// NukeUserGames/&lt;userId&gt; under the current server. The slash in the key makes
    /// UpdateChildrenAsync write that nested path while leaving other entries under NukeUserGames
    /// alone. Only that one value is written here.
    /// </summary>
    public void NukeGames(string _userId, Action _onSuccess, Action<string> _onFail) {
        Dictionary<string, object> childUpdates = new Dictionary<string, object>();
        childUpdates["NukeUserGames/" + _userId] = ServerValue.Timestamp;
        
        reference.UpdateChildrenAsync(childUpdates).ContinueWith(nukeRequest => {
            if (nukeRequest.IsFaulted) {
                _onFail("Failed to Nuke games");
            } else if (nukeRequest.IsCompleted) {
                _onSuccess();
            }
        });
    }
    
    /// <summary>
    /// Starts a suffix search with the full try budget. The empty suffixSoFar and triesLeft equal
    /// to maxTries mark the first attempt.
    /// </summary>
    public void GetNeededSuffix(string userName, int numberOfTries, Action<string, string> OnSuffixFoundSuccess, Action<string, string> OnSuffixFoundFailure) {        
        CheckSuffixes(userName, string.Empty, numberOfTries, numberOfTries, OnSuffixFoundSuccess, OnSuffixFoundFailure);
    }
    
    //Find the suffix that makes the user name unused
    public void CheckSuffixes(string userName, string suffixSoFar, int triesLeft, int maxTries, Action<string, string> OnSuffixFoundSuccess, Action<string, string> OnSuffixFoundFailure) {
        // Each call checks one candidate and recurses when the name is taken, so at most
        // numberOfTries candidates are checked. With userName "bob" and 3 tries, the first attempt
        // checks "bob" itself. If that is taken, the second appends a random digit d1 and checks
        // "bob"+d1, and the third checks "bob"+d1+d2. If that is also taken, triesLeft reaches 0
        // and failure is reported.
        if (triesLeft <= 0) {
            OnSuffixFoundFailure(userName, "No Suffix found");
            return;
        }

        string suffixToCheck = string.Empty;
        // No digit is added on the first attempt unless the name is empty, so an available name is
        // kept unchanged. Random.Range with int arguments excludes the upper bound, giving one
        // digit from 0 to 9.
        if (triesLeft < maxTries || (string.IsNullOrEmpty(userName))) {
            suffixToCheck = UnityEngine.Random.Range(0, 10).ToString();
        }

        CheckIfUserNameExists(userName + suffixSoFar + suffixToCheck, (exists) => {
            if (!exists) { //valid user name is found
                // Success returns the base name and the accumulated suffix separately; the caller
                // joins them.
                OnSuffixFoundSuccess(userName, suffixSoFar + suffixToCheck);
            } else {
                CheckSuffixes(userName, suffixSoFar + suffixToCheck, triesLeft - 1, maxTries, OnSuffixFoundSuccess, OnSuffixFoundFailure);
            }
        }, () => {
            // A failed lookup ends the whole search at once instead of using up a try.
            OnSuffixFoundFailure(userName, "Failed to check name");
        });
    }
    
    /// <summary>
    /// Removes spaces and lowercases, so "Al Bo" becomes "albo".
    /// </summary>
    private string CleanName(string name) {
        return name.Replace(" ", string.Empty).ToLower();
    }

    /// <summary>
    /// The two length rules apply to different forms: the cleaned name needs at least 3 characters
    /// and the raw name at most 20. "a b" fails because its cleaned form "ab" has only 2.
    /// </summary>
    private bool IsNameValid(string name, string cleanname) {
        if (cleanname.Length < 3) {
            return false;
        }

        if (name.Length > 20) {
            return false;
        }

        return true;
    }

    private bool IsNameVulgar(string name, string cleanname) {
        return true;
    }

    /// <summary>
    /// Every type except Open maps to "InviteOnly". ClubTypeForString is the inverse and turns any
    /// string but "Open" into InviteOnly.
    /// </summary>
    public static string StringForClubType(ClubType type) {
        switch (type) {
            case ClubType.Open:
                return "Open";
        }

        return "InviteOnly";
    }

    /// <summary>
    /// Exact, case-sensitive match on the stored role name; anything else, including null, gives
    /// NotAMember.
    /// </summary>
    public static ClubMembershipLevel ClubMembershipLevelForString(string level) {
        if (level == "Leader") {
            return ClubMembershipLevel.Leader;
        }
        if (level == "Officer") {
            return ClubMembershipLevel.Officer;
        }
        if (level == "Member") {
            return ClubMembershipLevel.Member;
        }

        return ClubMembershipLevel.NotAMember;
    }

    /// <summary>
    /// Inverse of ClubMembershipLevelForString; any unlisted level gives "NotAMember".
    /// </summary>
    private string StringForClubMembershipLevel(ClubMembershipLevel level) {
        switch (level) {
            case ClubMembershipLevel.Leader:
                return "Leader";
            case ClubMembershipLevel.Member:
                return "Member";
            case ClubMembershipLevel.Officer:
                return "Officer";
        }

        return "NotAMember";
    }

    /// <summary>
    /// Reads Members/&lt;userId&gt;/Role from a club object; a user with no Members entry is
    /// NotAMember.
    /// </summary>
    private ClubMembershipLevel GetClubMembershipLevel(JSONObject clubObject, string userId) {
        var memberInfo = clubObject["Members"].AsObject;
        if (memberInfo[userId] == null) {
            return ClubMembershipLevel.NotAMember;
        }
        return (ClubMembershipLevelForString(memberInfo[userId]["Role"]));
    }

    /// <summary>
    /// Leaders are included along with officers.
    /// </summary>
    private bool IsOfficer(ClubMembershipLevel level) {
        return level == ClubMembershipLevel.Leader || level == ClubMembershipLevel.Officer;
    }

    public static ClubType ClubTypeForString(string type) {
        if (type == "Open") {
            return ClubType.Open;
        }

        return ClubType.InviteOnly;
    }

    /// <summary>
    /// Club creation and the club mutations below are forwarded unchanged to
    /// FirebaseFunctionsManager, while club requests, invites and details are queried directly
    /// here.
    /// </summary>
    public void CreateNewClub(string clubname, string clubDescription, string clubIcon, ClubType clubType, Action<string> onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.CreateNewClub(clubname, clubDescription, clubIcon, clubType, onSuccess, onFailure, onError);
    }

    public void SearchForClubsContaining(string searchString, Action<List<ClubSummary>> onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.SearchForClubsContaining(searchString, onSuccess, onFailure, onError);
    }

    public void RequestJoinClub(string clubId, Action<ClubRequestStatusCode> onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.RequestJoinClub(clubId, onSuccess, onFailure, onError);
    }

    /// <summary>
    /// Lists the join requests whose ClubId child equals club_id, each turned into a
    /// ClubJoinRequest. No match yields an empty list, never null. An incomplete or faulted query
    /// goes to onError.
    /// </summary>
    public void GetOutstandingClubJoinRequestsForClub(string club_id, Action<List<ClubJoinRequest>> onSuccess, Action<string> onError) {
        string APIName = "GetOutstandingClubJoinRequestsForClub";

        var clubRequestsTable = reference.Child("ClubRequests");
        var queryTask = clubRequestsTable.OrderByChild("ClubId").EqualTo(club_id).GetValueAsync().ContinueWith(task => {
            if (task.IsCompleted && !task.IsFaulted) {
                List<ClubJoinRequest> requests = new List<ClubJoinRequest>();
                var requestsRawJson = GetRawJson(task);
                if (string.IsNullOrEmpty(requestsRawJson)) {
                    onSuccess(requests);
                    return;
                }

                var requestsNode = JSONNode.Parse(requestsRawJson) as JSONObject;
                
                foreach (KeyValuePair<string, JSONNode> requestEntry in requestsNode) {
                    ClubJoinRequest req = new ClubJoinRequest(requestEntry.Value.AsObject);
                    requests.Add(req);
                }
                
                onSuccess(requests);
            } else {
                string error = "something when wrong loading list of club requests";
                onError(error);
            }
        });
    }

    /// <summary>
    /// Same as the per-club query but filtered by UserId, so it returns one user's own requests
    /// across all clubs.
    /// </summary>
    public void GetOutstandingClubJoinRequests(string user_id, Action<List<ClubJoinRequest>> onSuccess, Action<string> onError)
    {
        string APIName = "GetOutstandingClubJoinRequests";

        var clubRequestsTable = reference.Child("ClubRequests");
        var queryTask = clubRequestsTable.OrderByChild("UserId").EqualTo(user_id).GetValueAsync().ContinueWith(task => {
            if (task.IsCompleted && !task.IsFaulted) {
                List<ClubJoinRequest> requests = new List<ClubJoinRequest>();
                var requestsRawJson = GetRawJson(task);
                if (string.IsNullOrEmpty(requestsRawJson)) {
                    onSuccess(requests);
                    return;
                }

                var requestsNode = JSONNode.Parse(requestsRawJson) as JSONObject;

                foreach (KeyValuePair<string, JSONNode> requestEntry in requestsNode) {
                    ClubJoinRequest req = new ClubJoinRequest(requestEntry.Value.AsObject);
                    requests.Add(req);
                }

                onSuccess(requests);
            } else {
                string error = "something when wrong loading list of club join requests";
                onError(error);
            }
        });
    }


    public void ApproveClubJoinRequest(string clubId, string requesterId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.ApproveClubJoinRequest(clubId, requesterId, onSuccess, onFailure, onError);
    }

    public void RejectClubJoinRequest(string userId, string clubId, string requesterId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.RejectClubJoinRequest(clubId, requesterId, onSuccess, onFailure, onError);
    }

    public void SendClubInvite(string clubId, string inviteeUserId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.SendClubInvite(clubId, inviteeUserId, onSuccess, onFailure, onError);
    }

    public void AcceptInvite(string clubId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.AcceptInvite(clubId, onSuccess, onFailure, onError);
    }

    public void DeclineInvite(string clubId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.DeclineInvite(clubId, onSuccess, onFailure, onError);
    }

    /// <summary>
    /// Collects the ClubInvites entries whose UserId equals userId into ClubInvite objects. An
    /// empty query result yields an empty list.
    /// </summary>
    public void GetPendingInvites(string userId, Action<List<ClubInvite>> onSuccess, Action<string> onError) {
        string APIName = "GetPendingInvites";

        var clubInvitesTable = reference.Child("ClubInvites");
        var queryTask = clubInvitesTable.OrderByChild("UserId").EqualTo(userId).GetValueAsync().ContinueWith(invitesLoadTask => {
            if (invitesLoadTask.IsCompleted && !invitesLoadTask.IsFaulted) {
                List<ClubInvite> invites = new List<ClubInvite>();

                var invitesRawJson = GetRawJson(invitesLoadTask);
                if (!string.IsNullOrEmpty(invitesRawJson)) {
                    var invitesNode = JSONNode.Parse(invitesRawJson) as JSONObject;

                    foreach (var inviteEntry in invitesNode) {
                        ClubInvite clubInvite = new ClubInvite(inviteEntry.Value.AsObject);
                        invites.Add(clubInvite);
                    }
                }

                onSuccess(invites);
            } else {
                string error = "something when wrong when querying for invites";
                onError(error);
            }
        });
    }

    public void KickPlayer(string clubId, string targetUserId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.KickPlayer(clubId, targetUserId, onSuccess, onFailure, onError);
    }

    public void LeaveClub(string clubId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.LeaveClub(clubId, onSuccess, onFailure, onError);
    }

    public void DisbandClub(string clubId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.DisbandClub(clubId, onSuccess, onFailure, onError);
    }

    public void SetNewLeader(string clubId, string newLeaderId, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.SetNewLeader(clubId, newLeaderId, onSuccess, onFailure, onError);
    }

    public void UpdateUserStatus(string clubId, string targetUserId, ClubMembershipLevel newStatus, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.UpdateUserStatus(clubId, targetUserId, newStatus, onSuccess, onFailure, onError);
    }

    public void UpdateClubDetails(string clubId, string newClubName, string newClubDescription, string newClubIcon, ClubType newClubType, Action onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.UpdateClubDetails(clubId, newClubName, newClubDescription, newClubIcon, newClubType, onSuccess, onFailure, onError);
    }

    /// <summary>
    /// Two-phase load. It reads ClubMembership/&lt;userId&gt;, whose keys are club ids, then
    /// fetches each Clubs/&lt;id&gt; in parallel. The lookup dictionary ties each fetch task back
    /// to its club id, since the raw JSON of a club body does not carry its own key. Clubs whose
    /// node is missing are left out, and any faulted fetch sends onError and no list.
    /// </summary>
    public void GetAffiliatedClubsForUser(string userId, Action<List<ClubDetails>> onSuccess, Action<string> onError) {
        string APIName = "GetAffiliatedClubsForUser";
        var clubsQuery = reference.Child("ClubMembership").Child(userId).GetValueAsync().ContinueWith(clubsListTask => {
            if (clubsListTask.IsCompleted && !clubsListTask.IsFaulted) {
                var clubsJson = GetRawJson(clubsListTask);
                // An empty membership node skips the second phase, which also avoids calling
                // ContinueWhenAll with no tasks.
                if (!string.IsNullOrEmpty(clubsJson)) {
                    var clubDetailFetches = new List<Task<DataSnapshot>>();
                    var lookup = new Dictionary<Task<DataSnapshot>, string>();

                    var clubsMembershipNode = JSONNode.Parse(clubsJson) as JSONObject;
                    foreach (KeyValuePair<string, JSONNode> entry in clubsMembershipNode) {
                        string clubId = entry.Key;
                        var clubFetchTask = reference.Child("Clubs").Child(clubId).GetValueAsync();
                        lookup[clubFetchTask] = clubId;
                        clubDetailFetches.Add(clubFetchTask);
                    }

                    Task.Factory.ContinueWhenAll(clubDetailFetches.ToArray(), results => {
                        var clubs = new List<ClubDetails>();
                        foreach (Task<DataSnapshot> result in results) {
                            if (result.IsFaulted) {
                                onError("Error querying club details");
                                return;
                            }
                            var clubJson = GetRawJson(result);
                            if (!string.IsNullOrEmpty(clubJson)) {
                                var clubDetailNode = JSONNode.Parse(clubJson) as JSONObject;
                                string resultClubId = lookup[result];
                                clubs.Add(new ClubDetails(resultClubId, clubDetailNode));
                            }
                        }
                        onSuccess(clubs);
                    });
                } else {
                    List<ClubDetails> clubs = new List<ClubDetails>();
                    onSuccess(clubs);
                }
            } else {
                string error = "Error querying club membership list";
                onError(error);
            }
        });
    }

    /// <summary>
    /// A missing club is a failure code, not an error: onFailure gets NoClubWithThatIdFailure,
    /// while query problems go to onError with a message.
    /// </summary>
    public void GetClubDetails(string clubId, Action<ClubDetails> onSuccess, Action<ClubRequestStatusCode> onFailure, Action<string> onError) {
        string APIName = "GetClubDetails";
        var clubTask = reference.Child("Clubs").Child(clubId).GetValueAsync().ContinueWith(clubInfoTask => {
            if (clubInfoTask.IsCompleted && !clubInfoTask.IsFaulted) {
                var clubJson = GetRawJson(clubInfoTask);
                if (string.IsNullOrEmpty(clubJson)) {
                    onFailure(ClubRequestStatusCode.NoClubWithThatIdFailure);
                    return;
                }
                JSONObject clubDetailNode = JSONNode.Parse(clubJson) as JSONObject;
                ClubDetails club = new ClubDetails(clubId, clubDetailNode);
                onSuccess(club);
            } else {
                string error = "Error querying club details";
                onError(error);
            }
        });
    }
    
    /// <summary>
    /// Archiving runs through FirebaseFunctionsManager like the club actions.
    /// </summary>
    public void ArchiveGame(string gameId, Action onSuccess, Action<GameRequestStatusCode> onFailure, Action<string> onError) {
        FirebaseFunctionsManager.ArchiveGame(gameId, onSuccess, onFailure, onError, 3);
    }

    /// <summary>
    /// Initial page of a chat room: messages ordered by their Timestamp child, keeping the last
    /// numMessages, which are the newest. Messages are read from the user's own copy under
    /// Chat/&lt;userId&gt;, so each user has a separate history path for the same room.
    /// </summary>
    public void GetNewestMessagesForRoom(int numMessages, string userId, string roomId, Action<string> _onSuccess, Action<string> onError) {
        reference
            .Child("Chat")
            .Child(userId)
            .Child("Messages")
            .Child("Room")
            .Child(roomId)
            .OrderByChild("Timestamp")
            .LimitToLast(numMessages)
            .GetValueAsync()
            .ContinueWith(task => {
                if (task.IsCompleted && !task.IsFaulted) {
                    string resultString = GetRawJson(task);
                    _onSuccess(resultString);
                } else {
                    onError("Failed to get messages");
                }
            });
    }

    /// <summary>
    /// Fetches messages after the newest one already held, and StartAt(priorMaxTimestamp + 1)
    /// excludes that message. With a prior maximum of 1000, the query returns every message stamped
    /// 1001 or later, with no count limit. Another message stamped exactly 1000 is excluded as
    /// well.
    /// </summary>
    public void GetNewerMessagesForRoom(long priorMaxTimestamp, string userId, string roomId, Action<string> _onSuccess, Action<string> onError) {
        reference
            .Child("Chat")
            .Child(userId)
            .Child("Messages")
            .Child("Room")
            .Child(roomId)
            .OrderByChild("Timestamp")
            .StartAt(priorMaxTimestamp + 1)
            .GetValueAsync()
            .ContinueWith(task => {
                if (task.IsCompleted && !task.IsFaulted) {
                    string resultString = GetRawJson(task);
                    _onSuccess(resultString);
                } else {
                    onError("Failed to get messages");
                }
            });
    }

    /// <summary>
    /// Pages backwards. EndAt(priorMinTimestamp - 1) keeps only messages older than the oldest one
    /// held, and LimitToLast takes the numMessages closest to it. With a minimum of 500 and
    /// numMessages 20, the result is the 20 newest messages stamped 499 or earlier.
    /// </summary>
    public void GetOlderMessagesForRoom(int numMessages, long priorMinTimestamp, string userId, string roomId, Action<string> _onSuccess, Action<string> onError) {
        reference
            .Child("Chat")
            .Child(userId)
            .Child("Messages")
            .Child("Room")
            .Child(roomId)
            .OrderByChild("Timestamp")
            .EndAt(priorMinTimestamp - 1)
            .LimitToLast(numMessages)
            .GetValueAsync()
            .ContinueWith(task => {
                if (task.IsCompleted && !task.IsFaulted) {
                    string resultString = GetRawJson(task);
                    _onSuccess(resultString);
                } else {
                    onError("Failed to get messages");
                }
            });
    }

    /// <summary>
    /// Setting the room's unread-count node to null deletes it, which clears the count. Listeners
    /// from RegisterToUnreadMessageCountRoomElementsChanged see ChildRemoved for each of its
    /// children.
    /// </summary>
    public void MarkMessagesRead(string userId, string chatRoomId, Action onSuccess, Action<string> onError) {
        reference
            .Child("Chat")
            .Child(userId)
            .Child("UnreadCounts")
            .Child("Room")
            .Child(chatRoomId)
            .SetValueAsync(null)
            .ContinueWith(task => {
                if (task.IsCompleted && !task.IsFaulted) {
                    onSuccess();
                } else {
                    onError("FAILED to removed all unread messages for room " + chatRoomId + " for " + userId);
                }
            });
    }
    
    #region RegisterEvents ----

    /// <summary>
    /// Wraps a listener so an exception it throws is logged instead of escaping into the Firebase
    /// event dispatch. Each call returns a new delegate, so a wrapped callback cannot later be
    /// detached with -= using the original callback.
    /// </summary>
    private EventHandler<ValueChangedEventArgs> ProtectCallback(EventHandler<ValueChangedEventArgs> callback) {
        return (_sender, _args) => {
            try {
                callback(_sender, _args);
            } catch (Exception e) {
                BLLogger.LogError("Exception occurred processing ValueChangedEventArgs");
                BLLogger.LogException(e);
            }
        };
    }
    
    /// <summary>
    /// Same wrapper for child events.
    /// </summary>
    private EventHandler<ChildChangedEventArgs> ProtectCallback(EventHandler<ChildChangedEventArgs> callback) {
        return (_sender, _args) => {
            try {
                callback(_sender, _args);
            } catch (Exception e) {
                BLLogger.LogError("Exception occurred processing ValueChangedEventArgs");
                BLLogger.LogException(e);
            }
        };
    }

    /// <summary>
    /// One callback handles both new and changed game summaries. ChildAdded also fires once for
    /// every summary already present when the listener is attached.
    /// </summary>
    public void RegisterToNewGame(
            string _userId, EventHandler<ChildChangedEventArgs> _onNewGameAddedCallback) {
        var query = reference.Child("UserGameStates").Child(_userId).Child("GameSummary");
        query.ChildAdded += ProtectCallback(_onNewGameAddedCallback);
        query.ChildChanged += ProtectCallback(_onNewGameAddedCallback);
    }

    /// <summary>
    /// Attaches the raw callback without ProtectCallback so that UnregisterGameChanges can remove
    /// the same delegate with -=. Exceptions from this callback are therefore not caught by this
    /// class.
    /// </summary>
    public void RegisterToGameDetailChanged(
            string userId,
            string _gameId,
            EventHandler<ValueChangedEventArgs> _onGameChangedCallback) {
        reference.Child("UserGameStates")
            .Child(userId)
            .Child("GameDetail")
            .Child(_gameId)
            .ValueChanged += _onGameChangedCallback;
    }

    /// <summary>
    /// Fires with the full UserSummary snapshot once when attached and again whenever any part of
    /// it changes.
    /// </summary>
    public void RegisterToUserSummaryChanged(
            string _userId, EventHandler<ValueChangedEventArgs> _onUserSummaryValueChangedCallback) {
        var query = reference.Child("UserStates").Child("UserSummary").Child(_userId);
        query.ValueChanged += ProtectCallback(_onUserSummaryValueChangedCallback);
    }

    /// <summary>
    /// RegisterToFriendInfoChanged and RegisterToOnlineStatusChanged listen to the same
    /// users/&lt;id&gt; node, so both fire on any change to that user, including FBName, profile or
    /// token updates.
    /// </summary>
    public void RegisterToFriendInfoChanged(
            string _userId, EventHandler<ValueChangedEventArgs> _onFriendValueChangedCallback) {
        rootReference.Child("users")
            .Child(_userId)
            .ValueChanged += ProtectCallback(_onFriendValueChangedCallback);
    }

    public void RegisterToUserDetailChanged(
            string _userId, EventHandler<ValueChangedEventArgs> _onUserDetailChangedCallback) {
        reference.Child("UserStates")
            .Child("UserDetail")
            .Child(_userId)
            .ValueChanged += ProtectCallback(_onUserDetailChangedCallback);
    }

    public void RegisterToOnlineStatusChanged(
            string _userId, EventHandler<ValueChangedEventArgs> _onOnlineStatusChangedCallback) {
        rootReference.Child("users")
            .Child(_userId)
            .ValueChanged += ProtectCallback(_onOnlineStatusChangedCallback);
    }

    /// <summary>
    /// Notifies when a room first gets an unread-count node; changes inside a room are watched per
    /// room by RegisterToUnreadMessageCountRoomElementsChanged.
    /// </summary>
    public void RegisterToUnreadMessageCountRoomAdded(
            string _userId, EventHandler<ChildChangedEventArgs> _onOnlineStatusChangedCallback) {
        var query =
            reference.Child("Chat")
                .Child(_userId)
                .Child("UnreadCounts")
                .Child("Room");
        query.ChildAdded += ProtectCallback(_onOnlineStatusChangedCallback);
    }

    /// <summary>
    /// Added and changed children share one callback, so a count that appears for the first time is
    /// handled like an update. Removals, such as MarkMessagesRead deleting the room node, go to the
    /// separate callback.
    /// </summary>
    public void RegisterToUnreadMessageCountRoomElementsChanged(
            string _userId,
            string roomId,
            EventHandler<ChildChangedEventArgs> onValueChangedCallback,
            EventHandler<ChildChangedEventArgs> onValueRemovedCallback) {
        var query =
            reference.Child("Chat")
                .Child(_userId)
                .Child("UnreadCounts")
                .Child("Room")
                .Child(roomId);
        query.ChildChanged += ProtectCallback(onValueChangedCallback);
        query.ChildAdded += ProtectCallback(onValueChangedCallback);
        query.ChildRemoved += ProtectCallback(onValueRemovedCallback);
    }

    /// <summary>
    /// Watches Chat/&lt;userId&gt;/Inbox with one callback for both new and changed entries;
    /// removals are not subscribed to.
    /// </summary>
    public void RegisterToNewInboxChanged(
            string _userId,
            EventHandler<ChildChangedEventArgs> onValueChangedCallback) {
        var query =
            reference.Child("Chat")
                .Child(_userId)
                .Child("Inbox");
        query.ChildChanged += ProtectCallback(onValueChangedCallback);
        query.ChildAdded += ProtectCallback(onValueChangedCallback);
    }

    public void UnregisterToNewGame() {
    }

    public void UnregisterToNewTurn() {
    }

    public void UnregisterToGameValueChanged() {
    }

    /// <summary>
    /// -= only removes a handler equal to the one added, so pass the same delegate instance that
    /// was given to RegisterToGameDetailChanged for these ids.
    /// </summary>
    public void UnregisterGameChanges(string userId, string gameId, EventHandler<ValueChangedEventArgs> detailsChange) {
        reference.Child("UserGameStates")
            .Child(userId)
            .Child("GameDetail")
            .Child(gameId)
            .ValueChanged -= detailsChange;
    }
    
    #endregion

    /// <summary>
    /// Turns a finished read into a JSON string: a null task, a null snapshot or an absent node all
    /// become an empty string, which callers treat as no data. It reads task.Result, which throws
    /// for a faulted task. It should therefore only get a task that has not faulted, or be called
    /// inside a try as LookupUserIdForFBIDs does.
    /// </summary>
    private string GetRawJson(Task<DataSnapshot> task) {
        if (task == null || task.Result == null) {
            return string.Empty;
        }

        var val = task.Result.GetRawJsonValue();
        return val ?? string.Empty;
    }
}
