using System;
using System.Collections.Generic;
using Facebook.Unity;
using Firebase.Auth;
using SimpleJSON;

// The Facebook side of the user: the Facebook login, the user's Facebook name and picture, connecting the Facebook
// account to the game account, announcing it to the server, and the game users among the user's Facebook friends.
public class FBManager
{
    private static FBManager instance;

    public static FBManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new FBManager();
            }
            return instance;
        }
    }

    private FBManager()
    {
        FB.Init(OnInitComplete);
    }

    // The Facebook SDK may still hold the login of an earlier run
    private void OnInitComplete()
    {
        if (FB.IsLoggedIn)
        {
            FetchProfile(() => { });
        }
    }

    public bool HasProfileUrl { get { return !string.IsNullOrEmpty(ProfileUrl); } }
    public string ProfileUrl { get; private set; }
    public string ProfileCacheKey { get; private set; }
    public bool HasFbName { get { return !string.IsNullOrEmpty(FbName); } }
    public string FbName { get; private set; }

    // The Facebook login's access token and Facebook user id
    public string Token { get { return AccessToken.CurrentAccessToken.TokenString; } }
    public string FbUserId { get { return AccessToken.CurrentAccessToken.UserId; } }

    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    // Logged in to Facebook, and the game account has the Facebook login
    public bool IsConnected()
    {
        return User.IsFBConnected();
    }

    public bool IsKnownFriend(string userId)
    {
        return GameManager.Instance.userData.User.IsFbFriend(userId);
    }

    // Logs in to Facebook and reads the user's name and picture; false when the login was cancelled or failed
    public void LogIn(Action<bool> onComplete)
    {
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, (ILoginResult result) =>
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                onComplete(false);
                return;
            }

            FetchProfile(() => { onComplete(true); });
        });
    }

    private void FetchProfile(Action onDone)
    {
        FB.API("/me?fields=name,picture", HttpMethod.GET, (IGraphResult result) =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                JSONObject profile = JSON.Parse(result.RawResult) as JSONObject;
                FbName = profile["name"].Value;
                ProfileUrl = profile["picture"]["data"]["url"].Value;
                ProfileCacheKey = profile["id"].Value;
            }
            onDone();
        });
    }

    // Connects the Facebook account to the game account (or only logs in to Facebook again when it is connected
    // already), then saves the Facebook id, name and picture in the user's profile and announces the connection
    public void ConnectOrReconnectHelper(Action onComplete)
    {
        LogIn((bool loggedIn) =>
        {
            if (!loggedIn)
            {
                onComplete();
                return;
            }

            if (User.HasCredentialsOfType(LoginType.Facebook))
            {
                OnConnected(onComplete);
                return;
            }

            FirebaseAuth.DefaultInstance.CurrentUser.LinkWithCredentialAsync(FacebookAuthProvider.GetCredential(Token)).ContinueWith(task =>
            {
                if (task.IsCanceled || task.IsFaulted)
                {
                    BLLogger.LogError("There was an error connecting Facebook: " + task.Exception);
                    UIManager.Instance.OpenInformationPopup("Error", "There was an error connecting your Facebook account", true);
                    onComplete();
                    return;
                }

                // A guest keeps the account through the Facebook login from now on
                if (GameManager.Instance.localSaveHandler.GetLoginCredential().loginType == LoginType.Anon)
                {
                    GameManager.Instance.localSaveHandler.UpdateStoredCredentialsToFacebook(Token, FbUserId);
                }
                OnConnected(onComplete);
            });
        });
    }

    private void OnConnected(Action onComplete)
    {
        GameManager.Instance.userData.UpdateFBID();
        GameManager.Instance.userData.UpdateProfileURL();
        GameManager.Instance.userData.UpdateFBName();
        // The user's summary now holds the Facebook id, by which the user's Facebook friends find them
        GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => { });
        TryAnnounceFBConnect();
        onComplete();
    }

    // Tells the server the user's Facebook id and Facebook friends
    public void TryAnnounceFBConnect()
    {
        if (!IsConnected())
        {
            return;
        }

        GetFriendFbIds((List<string> friendFbIds) =>
        {
            FirebaseFunctionsManager.AnnounceFBConnect(FbName, FbUserId, friendFbIds, (long timestamp) => { }, (string error) =>
            {
                BLLogger.LogError(error);
            });
        });
    }

    // The game user ids of the user's Facebook friends who play; they become the user's Facebook friends in the game
    public void GetUserIdsOfFriends(Action<List<string>> onGotIds)
    {
        GetFriendFbIds((List<string> friendFbIds) =>
        {
            if (friendFbIds.Count == 0)
            {
                onGotIds(new List<string>());
                return;
            }

            GameManager.Instance.saveStateManager.FirebaseDatabaseManager.LookupUserIdForFBIDs(friendFbIds, (Dictionary<string, string> userIdsByFbId) =>
            {
                List<string> userIds = new List<string>(userIdsByFbId.Values);
                GameManager.Instance.userData.User.AddFbFriends(userIds);
                onGotIds(userIds);
            });
        });
    }

    // The Facebook ids of the user's Facebook friends (none when not logged in to Facebook)
    private void GetFriendFbIds(Action<List<string>> onGotIds)
    {
        FB.API("/me/friends", HttpMethod.GET, (IGraphResult result) =>
        {
            List<string> friendFbIds = new List<string>();
            if (string.IsNullOrEmpty(result.Error))
            {
                JSONObject friends = JSON.Parse(result.RawResult) as JSONObject;
                foreach (JSONNode friend in friends["data"].AsArray)
                {
                    friendFbIds.Add(friend["id"]);
                }
            }
            onGotIds(friendFbIds);
        });
    }
}
