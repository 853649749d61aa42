/*
 * Records a player's resignation and whether it came from a timeout, and both constructors mark it
 * as ending the turn. Apply passes it to Game.ApplyMove through BoardMechanic's coroutine. The
 * timeout flag round-trips through JSON as an integer WasTimeout field under code RG.
 */
using System.Collections;
using SimpleJSON;

public class ResignGameMove : Move
{
    private bool wasTimeout;

    public ResignGameMove(Player _player, bool _wasTimeout) : base(-1, _player)
    {
        wasTimeout = _wasTimeout;
        IsEndTurnMove = true;
    }

    public ResignGameMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        // Without a Data object, wasTimeout keeps its default of false.
        if (obj["Data"] != null)
        {
            JSONObject jsonObject = obj["Data"] as JSONObject;
            // Any non-zero value reads as a timeout, so the 1 written by AsJSONObject maps back to
            // true.
            wasTimeout = jsonObject["WasTimeout"].AsInt != 0;
        }
        
        IsEndTurnMove = true;
    }

    public bool WasTimeout { get { return wasTimeout; } }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public static string TypeCode { get { return "RG"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new ResignGameMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            dataObject["WasTimeout"] = wasTimeout ? 1 : 0;
            obj["Data"] = dataObject;
            return obj;
        }
    }
}
