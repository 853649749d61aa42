/*
 * Holds a user's online flag, login time in milliseconds and the game being watched. It can be
 * built from a JSON object, a JSON string or live values. IsOnline needs both the flag and a login
 * inside the design timeout. TimeSinceOnline reports the elapsed milliseconds otherwise.
 */
using UnityEngine;

public class UserOnlineStatusData
{
    private bool isOnline;
    private long loginTime;
    public string WatchingGameId;

    public UserOnlineStatusData(SimpleJSON.JSONObject obj)
    {
        ApplyJSON(obj); 
    }

    public UserOnlineStatusData(bool IsOnline, string watchingGameId)
    {
        isOnline = IsOnline;
        WatchingGameId = watchingGameId;
        loginTime = Epoch.CurrentMillsecond();
    }

    /// <summary>
    /// An empty string becomes an empty object; a parse result that is not a JSONObject reaches
    /// ApplyJSON as null and takes the defaults.
    /// </summary>
    public UserOnlineStatusData(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            ApplyJSON(new SimpleJSON.JSONObject()); 
        }
        else
        {
            ApplyJSON(SimpleJSON.JSONObject.Parse(s) as SimpleJSON.JSONObject);    
        }
    }

    public bool IsOnline
    {
        get
        {
            if (!isOnline)
            {
                return false;
            }
            // For example, with a timeout of 60000 and a current time of 1,000,000, the user is
            // online only if loginTime is above 940,000.
            return (loginTime > Epoch.CurrentMillsecond() - GameManager.Instance.designInformation.OnlineTimeoutMilliseconds);
        }
    }

    private void ApplyJSON(SimpleJSON.JSONObject obj)
    {
        isOnline = obj == null ? false : obj["onlineState"].AsBool;
        WatchingGameId = obj == null ? null : obj["currentlyWatching"];
        loginTime = obj == null ? 0 : (long)obj["loginTime"].AsDouble;
    }

    public void UpdateFromUserOnlineStatusData(UserOnlineStatusData newData)
    {
        isOnline = newData.isOnline;
        WatchingGameId = newData.WatchingGameId;
        loginTime = newData.loginTime;
    }

    /// <summary>
    /// Returns 0 while online, -1 when no login time is known, and otherwise the milliseconds since
    /// login.
    /// </summary>
    public long TimeSinceOnline()
    {
        if (IsOnline) return 0;
        if (loginTime == 0) return -1;
        return Epoch.CurrentMillsecond() - loginTime;
    }
}
