using SimpleJSON;

// A friend as the friends list shows them: their node /users/<userId> (names, picture, Facebook name) and the online
// status kept in the same node.
public class UserFriend
{
    public string userId;
    public string userName;
    public string displayName;
    public string profileURL;
    public string profileCacheKey;
    private string fbName;
    private UserOnlineStatusData onlineStatusData;

    public UserFriend(string _userId, JSONObject obj)
    {
        userId = _userId;
        userName = obj["userName"].Value;
        displayName = obj["displayName"].Value;
        profileURL = obj["ProfileURL"].Value;
        profileCacheKey = obj["ProfileCacheKey"].Value;
        fbName = obj["FBName"].Value;
        onlineStatusData = new UserOnlineStatusData(obj);
    }

    public bool onlineStatus
    {
        get
        {
            return onlineStatusData.IsOnline;
        }
    }

    // Milliseconds since the friend was last online (0 while online, -1 if never seen)
    public long TimeSinceOnline()
    {
        return onlineStatusData.TimeSinceOnline();
    }

    public void ForceUpdateOnlineStatus(UserOnlineStatusData newStatus)
    {
        onlineStatusData.UpdateFromUserOnlineStatusData(newStatus);
    }

    // A Facebook friend is shown under their Facebook name
    public string GetDisplayName()
    {
        string name = displayName;
        if (!string.IsNullOrEmpty(fbName) && GameManager.Instance.userData.User.IsFbFriend(userId))
        {
            name = fbName;
        }
        if (string.IsNullOrEmpty(name))
        {
            name = userName;
        }
        return name.ToUpper();
    }
}
