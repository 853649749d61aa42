using SimpleJSON;

// A player's public profile, the node /users/<userId>: names, Facebook id and name, profile picture.
public class WordsUser
{
    // The opponent of a SmartMatch game that nobody has claimed yet; the server puts the claiming player in its place.
    public const string MatchMakingPlaceholderUserId = "MatchmakingPlaceholder";

    public string userId;
    public string userName;
    public string displayName;
    public string fbid;
    public string profileURL;
    public string profileCacheKey;
    public string fbName;

    // _json is the raw JSON of /users/<userId>, empty when that node does not exist yet
    public WordsUser(string _userId, string _json)
    {
        ApplyJSON(_userId, string.IsNullOrEmpty(_json) ? new JSONObject() : JSON.Parse(_json) as JSONObject);
    }

    public WordsUser(string _userId, JSONObject obj)
    {
        ApplyJSON(_userId, obj);
    }

    // The result of a query on /users: { "<userId>": { ... } }
    public WordsUser(string _queryResultJson)
    {
        foreach (var pair in JSON.Parse(_queryResultJson) as JSONObject)
        {
            ApplyJSON(pair.Key, pair.Value.AsObject);
        }
    }

    private void ApplyJSON(string _userId, JSONObject obj)
    {
        userId = _userId;
        userName = obj["userName"].Value;
        displayName = obj["displayName"].Value;
        fbid = obj["FBID"].Value;
        profileURL = obj["ProfileURL"].Value;
        profileCacheKey = obj["ProfileCacheKey"].Value;
        fbName = obj["FBName"].Value;
    }

    public static WordsUser MakeWordsUser(string _userId, string _userName, string _displayName)
    {
        JSONObject obj = new JSONObject();
        obj["userName"] = _userName;
        obj["displayName"] = _displayName;
        return new WordsUser(_userId, obj);
    }

    public static WordsUser MatchmakingUser()
    {
        return MakeWordsUser(MatchMakingPlaceholderUserId, "matchmaking", "Matchmaking");
    }
}
