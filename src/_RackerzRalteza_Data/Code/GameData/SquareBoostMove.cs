/*
 * Records a power that puts a point boost on one board square, given by its row and column. The
 * three values are written under Data as Row, Column and Points. The JSON constructor reads them
 * back and marks the move as not ending the turn.
 */
using System.Collections;
using SimpleJSON;

public class SquareBoostMove : Move
{
    private int row;
    private int column;
    private int points;

    public SquareBoostMove(int _powerNumber, Player _player, int _row, int _column, int _points) : base(_powerNumber, _player)
    {
        row = _row;
        column = _column;
        points = _points;
    }

    public SquareBoostMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        IsEndTurnMove = false;
        JSONObject dataObj = obj["Data"].AsObject;
        row = dataObj["Row"];
        column = dataObj["Column"];
        points = dataObj["Points"];
    }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public int Row { get { return row; } }

    public int Column { get { return column; } }

    public int Points { get { return points; } }

    public static string TypeCode { get { return "SB"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new SquareBoostMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            // Data is attached before it is filled. Because the object is held by reference, the
            // later assignments still appear in the result.
            obj["Data"] = dataObject;
            dataObject["Row"] = row;
            dataObject["Column"] = column;
            dataObject["Points"] = points;
            return obj;
        }
    }
}
