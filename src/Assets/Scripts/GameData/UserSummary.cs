using SimpleJSON;

// What other players see of a user: the node <prefix>/UserStates/UserSummary/<userId>, written from
// User.UserSummaryJSONObject (names, level, equipped skins, champ levels, profile picture) plus the save's Timestamp.
public class UserSummary
{
    private string displayName;
    private JSONObject equippedSkins;
    private JSONObject champLevels;

    public string UserName { get; private set; }
    public string ProfileURL { get; private set; }
    public string ProfileCacheKey { get; private set; }
    public long Timestamp { get; private set; }

    public UserSummary(string _userId, JSONObject obj)
    {
        UserName = obj["userName"].Value;
        displayName = obj["displayName"].Value;
        equippedSkins = obj["equippedSkins"].AsObject;
        champLevels = obj["champLevels"].AsObject;
        ProfileURL = obj["ProfileURL"].Value;
        ProfileCacheKey = obj["ProfileCacheKey"].Value;
        Timestamp = (long)obj["Timestamp"].AsDouble;
    }

    public string GetNameForDisplay()
    {
        return string.IsNullOrEmpty(displayName) ? UserName : displayName;
    }

    // The skin the user has equipped for that champ, else the champ's default skin
    public Skin GetSkin(string champId)
    {
        string skinId = equippedSkins[champId];
        if (skinId != null && SkinManager.Instance.IsSkinId(skinId))
        {
            return SkinManager.Instance.SkinForId(skinId);
        }
        return ChampManager.Instance.ChampForId(champId).DefaultSkin;
    }

    // A champ the user never levelled is at level 1, as in ChampLevels
    public int GetChampLevel(string champId)
    {
        if (champLevels[champId] == null)
        {
            return 1;
        }
        return champLevels[champId].AsInt;
    }

    public static UserSummary GetMatchmakingPlayerSummary()
    {
        WordsUser placeholder = WordsUser.MatchmakingUser();
        JSONObject obj = new JSONObject();
        obj["userName"] = placeholder.userName;
        obj["displayName"] = placeholder.displayName;
        return new UserSummary(placeholder.userId, obj);
    }
}
