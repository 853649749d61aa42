/*
 * Records a power that places point boosts on several squares. Each boost is a PointBoostInfo
 * holding a row, a column and a number of points. In JSON the boosts form an array under Data.B,
 * and each element is a small object with keys R, C and P. The JSON constructor rebuilds the list
 * in the same order and marks the move as not ending the turn.
 */
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

public class ThreePointSprinkleMove : Move
{
    List<PointBoostInfo> boosts;

    public ThreePointSprinkleMove(int _powerNumber, List<PointBoostInfo> _boosts, Player _player) : base(_powerNumber, _player)
    {
        // The list is kept by reference, so changes the caller makes to it later become part of
        // this move.
        boosts = _boosts;
    }

    public ThreePointSprinkleMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        IsEndTurnMove = false;
        JSONObject dataObj = obj["Data"].AsObject;
        JSONArray boostsArr = dataObj["B"].AsArray;
        boosts = new List<PointBoostInfo>();

        // Each element is converted with AsObject before PointBoostInfo reads its R, C and P keys.
        foreach (JSONNode info in boostsArr)
        {
            boosts.Add(new PointBoostInfo(info.AsObject));
        }
    }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public List<PointBoostInfo> Boosts { get { return boosts; } }

    public static string TypeCode { get { return "3PS"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new ThreePointSprinkleMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            JSONArray boostsArray = new JSONArray();

            foreach (PointBoostInfo info in boosts)
            {
                boostsArray.Add(info.AsJSONObject);
            }

            dataObject["B"] = boostsArray;
            obj["Data"] = dataObject;
            return obj;
        }
    }
}

/// <summary>
/// A plain holder for one boosted square, with public fields. A boost at row 7, column 3 worth 3
/// points is written as {"R":7,"C":3,"P":3}.
/// </summary>
public class PointBoostInfo
{
    public int row;
    public int column;
    public int points;

    public PointBoostInfo(JSONObject obj)
    {
        row = obj["R"];
        column = obj["C"];
        points = obj["P"];
    }

    public PointBoostInfo(int _row, int _column, int _points)
    {
        row = _row;
        column = _column;
        points = _points;
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject dataObject = new JSONObject();
            dataObject["R"] = row;
            dataObject["C"] = column;
            dataObject["P"] = points;
            return dataObject;
        }
    }
}
