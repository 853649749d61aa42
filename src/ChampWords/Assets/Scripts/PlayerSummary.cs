using SimpleJSON;

/// <summary>
/// Similar to Player, but has everything we need to show the EOG and Notification Screens.
/// </summary>
public class PlayerSummary
{
    // enough to identify this player
    private string userId;                      // FB user ID

    // enough to display the player visually in notification/eog screens
    private int score;                          // current score
    private string name;                        // FB user name
    private Champ champ;                        // current champ
    private Skin skin;                          // current skin
    // also uses PhotoURL getter to load from the web

    private bool isEOGSeen;                     // EOG has been seen
    private bool isLocalPlayer;                 // Whether this is the local player or not. Used for disallowing 'Skip' button for local player in EOG screen
    private bool didResign;                     // resigned, display this in the rack instead of showing the bonus
    private float recordedLevelProgress;        // as of the last turn, used so the correct xp bar progress is displayed
    private long lastMoveTimestamp;             // store the timestamp information here to show in EOG list

    /*  INITIALIZATION  */

    /// <summary>
    /// initialize from a jsonobject
    /// </summary>
    /// <param name="obj"></param>
    public PlayerSummary(JSONObject obj, string localPlayerId)
    {
        userId = (string)obj["UserId"];
        isLocalPlayer = userId == localPlayerId;
        score = obj["Score"];
        name = obj["Name"];
        isEOGSeen = obj["IsEOGSeen"];

        // try get skin
        if (obj["Skin"] != null)
        {
            skin = SkinManager.Instance.SkinForId(obj["Skin"]);
            champ = skin.Champ;
        }
        else
        {
            champ = ChampManager.Instance.UnknownChamp;
            skin = champ.DefaultSkin;
        }

        didResign = obj["DidResign"];
        recordedLevelProgress = obj["RecordedLevelProgress"].AsFloat;

        // Store the timestamp information. Depending on the version of the move being serialized, we might be storing timestamps in millis or seconds. 
        // Convert ALL timestamps to be milliseconds --> If the timestamp is greater than 10 billion (1e10), we assume it's a millisecond timestamp, otherwise it's seconds and we need to convert it
        if (obj["TS"] == null)
        {
            lastMoveTimestamp = -1L;
        }
        else
        {
            long posibleMillisTimestamp = (long)obj["TS"].AsDouble;
            if (posibleMillisTimestamp > 10000000000)
            {
                lastMoveTimestamp = posibleMillisTimestamp;
            }
            else
            {
                lastMoveTimestamp = posibleMillisTimestamp * 1000;
            }
        }

        UpdateUsername();
    }

    /// <summary>
    /// Get the players name from the server
    /// </summary>
    public void UpdateUsername()
    {
        if (isLocalPlayer)
        {
            name = GameManager.Instance.userData.serverUser.DisplayName;
        }
    }

    /*  SIMPLE FIELD GETTERS AND SETTERS  */

    public string UserId { get { return userId; } }
    public bool IsLocalPlayer { get { return isLocalPlayer; } }
    public string PhotoURL { get { return null; } }
    public string Name { get { return name; } set { name = value; } }
    public int Score { get { return score; } set { score = value; } }
    public Champ Champ { get { return champ; } }
    public Skin Skin { get { return skin; } }
    public bool IsEOGSeen { get { return isEOGSeen; } }
    public bool DidResign { get { return didResign; } }
    public float RecordedLevelProgress{ get { return recordedLevelProgress; } }
    public bool HasUser { get { return IsLocalPlayer; } }

    /// <summary>
    /// gets the wrapped user data from the game manager
    /// </summary>
    public User User
    {
        get
        {
            return HasUser ? GameManager.Instance.userData.User : null;
        }
    }

    public long LastMoveTimestamp { get { return lastMoveTimestamp; } }

    /*  COMPLEX GETTERS AND SETTERS  */

    /// <summary>
    /// Sets the skin and possibly the champ
    /// </summary>
    /// <param name="_skin"></param>
    public void SetSkin(Skin _skin)
    {
        skin = _skin;
        champ = skin.Champ;
    }
}
