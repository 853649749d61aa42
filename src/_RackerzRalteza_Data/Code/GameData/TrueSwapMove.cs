/*
 * Records trading the tile in one rack slot for a chosen letter, keeping both the old letter and
 * the new one. Whether the trade ends the turn is passed to the live constructor. The JSON stores
 * the three values under Data as RackIndex, OldLetter and NewLetter, and the JSON constructor
 * reads those same keys.
 */
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

public class TrueSwapMove : Move
{
    private int letterIndex;
    private string letter;
    private string letterToSwapFor;

    public TrueSwapMove(int _powerNumber, int _letterIndex, string _letter, string _letterToSwapFor, bool _isEndTurnMove, Player _player) : base(_powerNumber, _player)
    {
        IsEndTurnMove = _isEndTurnMove;
        letterIndex = _letterIndex;
        letter = _letter;
        letterToSwapFor = _letterToSwapFor;
    }

    public TrueSwapMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        JSONObject dataObj = obj["Data"].AsObject;

        // OldLetter fills Letter and NewLetter fills LetterToSwapFor, matching how AsJSONObject
        // writes them.
        letterIndex = dataObj["RackIndex"];
        letter = dataObj["OldLetter"];
        letterToSwapFor = dataObj["NewLetter"];
    }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public int LetterIndex { get { return letterIndex; } }
    public string Letter { get { return letter; } }
    public string LetterToSwapFor { get { return letterToSwapFor; } }

    public static string TypeCode { get { return "TS"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new TrueSwapMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();

            dataObject["RackIndex"] = letterIndex;
            dataObject["OldLetter"] = letter;
            dataObject["NewLetter"] = letterToSwapFor;

            obj["Data"] = dataObject;
            return obj;
        }
    }
}
