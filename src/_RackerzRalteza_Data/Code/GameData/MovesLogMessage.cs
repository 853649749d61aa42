/*
 * Holds one entry for the moves log. An entry has its text, the number of the player it concerns,
 * who may see it, and whether it is major. It converts to and from a JSON object with
 * single-letter keys. CanBeSeenBy filters entries for each viewer, and PlainMessage strips markup
 * tags to give plain text.
 */
using SimpleJSON;
using System.Text.RegularExpressions;

public class MovesLogMessage
{
    private string message;
    private int playerNumber;
    private Visibility visibility;
    private bool isMajor;

    public MovesLogMessage(string _message, Player _player, bool _isMajor)
    {
        message = _message;
        playerNumber = _player.PlayerNumber;
        visibility = Visibility.Both;
        isMajor = _isMajor;
    }

    public MovesLogMessage(string _message, Player _player, bool _isMajor, Visibility _visibility)
    {
        message = _message;
        playerNumber = _player.PlayerNumber;
        visibility = _visibility;
        isMajor = _isMajor;
    }

    public MovesLogMessage(JSONObject obj)
    {
        message = obj["M"];
        playerNumber = obj["P"];
        // Visibility is stored as its integer value, so changing the enum's underlying values
        // would change how saved entries read back.
        visibility = (Visibility)obj["V"].AsInt;
        // Any positive number reads as major. Zero or a negative value reads as not major.
        isMajor = obj["I"].AsInt > 0 ? true : false;
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();
            obj["M"] = message;
            obj["P"] = playerNumber;
            obj["V"] = (int)visibility;
            obj["I"] = isMajor ? 1 : 0;
            return obj;
        }
    }

    /// <summary>
    /// Both shows the entry to everyone. PlayerOnly shows it only to the player it concerns. Any
    /// other value shows it to everyone except that player.
    /// </summary>
    public bool CanBeSeenBy(Player player)
    {
        if (visibility == Visibility.Both)
        {
            return true;
        }

        if (visibility == Visibility.PlayerOnly)
        {
            return player.PlayerNumber == playerNumber;
        }

        return player.PlayerNumber != playerNumber;
    }

    public string Message { get { return message; } }

    /// <summary>
    /// The lazy pattern removes each tag on its own, so "&lt;b&gt;CAT&lt;/b&gt; scored" becomes
    /// "CAT scored" and the text between the tags is kept.
    /// </summary>
    public string PlainMessage { get { return Regex.Replace(Message, "<.*?>", string.Empty); } }

    public bool IsMajor { get { return isMajor; } }
}
