/*
 * Ends the turn through a power in exchange for a number of points. The points are saved in JSON
 * under Data.P and read back by the JSON constructor. That constructor falls back to zero when the
 * key is absent.
 */
using System.Collections;
using SimpleJSON;

public class PassTurnForPointsMove : Move
{
    private int points;

    public PassTurnForPointsMove(int _powerNumber, int _points, Player _player) : base(_powerNumber, _player)
    {
        points = _points;
        // Ending the turn is fixed here and is not passed in.
        IsEndTurnMove = true;
    }

    public PassTurnForPointsMove(JSONObject obj, Game _game) : base(obj, _game)
    {

        // A null comparison checks whether P was written, so data saved without P reads as zero
        // points.
        if (obj["Data"]["P"] == null)
        {
            points = 0;
        }
        else
        {
            points = obj["Data"]["P"];
        }
    }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public int Points { get { return points; } }

    public static string TypeCode { get { return "PTP"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new PassTurnForPointsMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            dataObject["P"] = points;
            obj["Data"] = dataObject;
            return obj;
        }
    }
}
