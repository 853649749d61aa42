/*
 * An animation action that records a move: a log message and an optional pair of indices. The pair
 * is written under Data as an Indices object with t and m keys only when it is set. The JSON
 * constructor rebuilds it from those keys.
 */
using SimpleJSON;

public class MoveMadeAnimAction : AnimAction
{
    string moveLogMessage;

    public MoveMadeAnimAction(Game _game, Player _player) : base(_game, _player)
    {
        moveLogMessage = string.Empty;
    }

    public MoveMadeAnimAction(Game _game, Player _player, string _moveLogMessage) : base(_game, _player)
    {
        moveLogMessage = _moveLogMessage;
    }

    public MoveMadeAnimAction(JSONObject obj, Game _game, Player _player) : base(obj, _game, _player)
    {
        JSONObject data = obj["Data"].AsObject;
        moveLogMessage = data["Message"];
        
        // t becomes Item1 and m becomes Item2, mirroring what AsJSONObject writes.
        var indicesObj = data["Indices"].AsObject;
        if (indicesObj != null)
        {
            SetMoveIndices(new System.Tuple<int, int>(indicesObj["t"].AsInt, indicesObj["m"].AsInt));
        }

    }

    public string MoveLogMessage
    {
        get
        {
            return moveLogMessage;
        }
    }

    public static string TypeCode { get { return "M"; } }
    public override string GetTypeCode() { return TypeCode; }

    /// <summary>
    /// Null unless SetMoveIndices is called or the pair is restored from JSON.
    /// </summary>
    public System.Tuple<int, int> MoveIndices { get; private set; }

    public static AnimAction Make(JSONObject obj, Game _game, Player _player)
    {
        return new MoveMadeAnimAction(obj, _game, _player);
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
            data["Message"] = moveLogMessage;
            // Indices are written only when set, so actions that never had them carry no Indices
            // key.
            if(MoveIndices != null)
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
