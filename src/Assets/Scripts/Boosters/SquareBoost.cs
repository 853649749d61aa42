/*
 * A boost tied to one board square, holding its row, column and point value. It can be built
 * directly or from JSON. AsJSONObject writes the same Row, Column and Points keys under Data that
 * the JSON constructor reads, next to the base Type and TTL.
 */
using SimpleJSON;

public class SquareBoost : Boost
{
    int row;
    int col;
    int points;

    public SquareBoost(int _ttl, Game _game, int _row, int _col, int _points) : base(_ttl, _game) {
        row = _row;
        col = _col;
        points = _points;
    }

    public SquareBoost(JSONObject obj, Game _game) : base(obj, _game)
    {
        JSONObject data = obj["Data"].AsObject;
        row = data["Row"];
        col = data["Column"];
        points = data["Points"];
    }

    public int Row
    {
        get
        {
            return row;
        }
    }

    public int Col
    {
        get
        {
            return col;
        }
    }

    public int Points
    {
        get
        {
            return points;
        }
    }

    /// <summary>
    /// BoostManager uses this string to pick SquareBoost.Make. It must match the Type that
    /// getBaseJson writes through GetTypeCode.
    /// </summary>
    public static string TypeCode { get { return "SquareBoost"; } }
    public override string GetTypeCode() { return TypeCode; }

    public static Boost Make(JSONObject obj, Game _game)
    {
        return new SquareBoost(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject baseObj = getBaseJson();
            JSONObject data = new JSONObject();
            data["Row"] = row;
            data["Column"] = col;
            data["Points"] = points;
            baseObj["Data"] = data;
            return baseObj;
        }
    }

}
