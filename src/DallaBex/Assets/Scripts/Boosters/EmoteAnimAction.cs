/*
 * An animation action that carries an emote: an id plus the text looked up for it through
 * GameManager's design information. AsJSONObject writes both Emote and EmoteId under Data. When
 * the id is present, loading uses it and looks the text up again.
 */
using SimpleJSON;

public class EmoteAnimAction : AnimAction
{
    string emote;
    string emoteId;

    public EmoteAnimAction(Game _game, Player _player) : base(_game, _player)
    {
        emote = string.Empty;
        emoteId = string.Empty;
    }

    /// <summary>
    /// GameManager.Instance and its design information must be ready, because the text is looked up
    /// right away.
    /// </summary>
    public EmoteAnimAction(string _emoteId, Game _game, Player _player) : base(_game, _player)
    {
        emoteId = _emoteId;
        emote = GameManager.Instance.designInformation.getEmoteText(emoteId);
    }

    public EmoteAnimAction(JSONObject obj, Game _game, Player _player) : base(obj, _game, _player)
    {
        JSONObject data = obj["Data"].AsObject;

        // With an EmoteId the text comes from the lookup. Otherwise the id stays empty and the
        // text is taken from the object's top-level Emote key.
        if (data["EmoteId"] != null)
        {
            emoteId = data["EmoteId"];
            emote = GameManager.Instance.designInformation.getEmoteText(emoteId);
        }
        else
        {
            emoteId = string.Empty;
            emote = obj["Emote"];
        }
    }

    public string Emote
    {
        get
        {
            return emote;
        }
    }

    public string EmoteId
    {
        get
        {
            return emoteId;
        }
    }

    public static string TypeCode { get { return "E"; } }
    public override string GetTypeCode() { return TypeCode; }

    public static AnimAction Make(JSONObject obj, Game _game, Player _player)
    {
        return new EmoteAnimAction(obj, _game, _player);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject baseObj = getBaseJson();
            JSONObject data = new JSONObject();
            data["Emote"] = emote;
            data["EmoteId"] = emoteId;
            baseObj["Data"] = data;
            return baseObj;
        }
    }
}
