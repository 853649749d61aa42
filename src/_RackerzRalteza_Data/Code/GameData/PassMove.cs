/*
 * A turn-ending pass that uses no power, marked by the power number -1, and carries no data of its
 * own. It writes an empty Data object next to the base fields and restores itself from that JSON
 * through the base constructor.
 */
using System.Collections;
using SimpleJSON;

public class PassMove : Move
{
    public PassMove(Player _player) : base(-1, _player)
    {
        IsEndTurnMove = true;
    }

    public PassMove(JSONObject obj, Game game) : base(obj, game)
    {
        IsEndTurnMove = true;
    }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public static string TypeCode { get { return "P"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game game)
    {
        return new PassMove(obj, game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            // Data is written even though it is empty, which keeps the same shape as the other
            // moves.
            obj["Data"] = dataObject;
            return obj;
        }
    }
}
