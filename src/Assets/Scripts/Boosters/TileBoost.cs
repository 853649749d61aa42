/*
 * A boost that starts on a rack slot and can later be moved to a board cell with a letter. The int
 * constructor fills only rackIndex and points and sets row and column to -2. SetLetter then moves
 * it to the board by setting row, column and letter and putting -2 in rackIndex. The JSON form
 * keeps all five fields, so either state survives a round trip.
 */
using SimpleJSON;

public class TileBoost : Boost
{
    int rackIndex;
    int row;
    int col;
    string letter;
    int points;

    public TileBoost(int _ttl, Game _game, int _rackIndex, int _points) : base(_ttl, _game)
    {
        row = -2;
        col = -2;
        letter = string.Empty;
        rackIndex = _rackIndex;
        points = _points;
    }

    public TileBoost(JSONObject obj, Game _game) : base(obj, _game)
    {
        JSONObject data = obj["Data"].AsObject;
        rackIndex = data["RackIndex"];
        row = data["Row"];
        col = data["Column"];
        letter = data["Letter"];
        points = data["Points"];
    }

    public int RackIndex
    {
        get
        {
            return rackIndex;
        }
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

    public string Letter
    {
        get
        {
            return letter;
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
    /// The serialized Type is "Booster", not the class name, and BoostManager keys on this value.
    /// </summary>
    public static string TypeCode { get { return "Booster"; } }
    public override string GetTypeCode() { return TypeCode; }

    public static Boost Make(JSONObject obj, Game _game)
    {
        return new TileBoost(obj, _game);
    }

    /// <summary>
    /// After this call RackIndex reads -2. In the same way, a Row and Col of -2 mark a boost still
    /// on the rack.
    /// </summary>
    public void SetLetter(string _letter, int _row, int _col)
    {
        rackIndex = -2;
        row = _row;
        col = _col;
        letter = _letter;
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject baseObj = getBaseJson();
            JSONObject data = new JSONObject();
            data["Row"] = row;
            data["RackIndex"] = rackIndex;
            data["Column"] = col;
            data["Letter"] = letter;
            data["Points"] = points;
            baseObj["Data"] = data;
            return baseObj;
        }
    }

}
