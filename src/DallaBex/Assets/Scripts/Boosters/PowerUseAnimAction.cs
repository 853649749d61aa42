/*
 * An animation action for a power use, holding a message, a power number and an optional index
 * pair. The message and number are stored under Power and PowerNumber. As in MoveMadeAnimAction,
 * the pair goes under Data as Indices with t and m keys only when set, and it is restored from
 * those keys on load.
 */
using SimpleJSON;

public class PowerUseAnimAction : AnimAction
{
    string powerMessage;
    int powerNumber;

    public PowerUseAnimAction(Game _game, Player _player) : base(_game, _player)
    {
        powerMessage = string.Empty;
        powerNumber = 0;
    }

    /// <summary>
    /// Takes the number before the message. The two-argument constructor uses 0 and an empty string
    /// instead.
    /// </summary>
    public PowerUseAnimAction(Game _game, Player _player, int _powerNumber, string _powerMessage ) : base(_game, _player)
    {
        powerMessage = _powerMessage;
        powerNumber = _powerNumber;
    }

    public PowerUseAnimAction(JSONObject obj, Game _game, Player _player) : base(obj, _game, _player)
    {
        JSONObject data = obj["Data"].AsObject;
        powerMessage = data["Power"];
        powerNumber = data["PowerNumber"];
        var indicesObj = data["Indices"].AsObject;
        if (indicesObj != null)
        {
            // t maps to Item1 and m to Item2, matching the keys AsJSONObject writes.
            SetMoveIndices(new System.Tuple<int, int>(indicesObj["t"].AsInt, indicesObj["m"].AsInt));
        }
    }

    public string PowerMessage
    {
        get
        {
            return powerMessage;
        }
    }

    public int PowerNumber
    {
        get
        {
            return powerNumber;
        }
    }

    public static string TypeCode { get { return "T"; } }
    public override string GetTypeCode() { return TypeCode; }
    /// <summary>
    /// Null unless SetMoveIndices is called or loading found Indices in Data.
    /// </summary>
    public System.Tuple<int, int> MoveIndices { get; private set; }
    public static AnimAction Make(JSONObject obj, Game _game, Player _player)
    {
        return new PowerUseAnimAction(obj, _game, _player);
    }
    public void SetMoveIndices(System.Tuple<int, int> indices)
    {
        MoveIndices = indices;
    }
    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject baseObj = getBaseJson();
            JSONObject data = new JSONObject();
            data["Power"] = powerMessage;
            data["PowerNumber"] = powerNumber;
            // The Indices key is omitted when no pair is set.
            if (MoveIndices != null)
            {
                JSONObject indices = new JSONObject();
                indices["t"] = MoveIndices.Item1;
                indices["m"] = MoveIndices.Item2;
                data["Indices"] = indices;
            }
            baseObj["Data"] = data;
            return baseObj;
        }
    }
}
