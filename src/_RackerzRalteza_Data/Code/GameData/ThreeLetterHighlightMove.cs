/*
 * Records a power with a single show-letters option; the move does not end the turn. The option is
 * written under Data as ShowLetters, 1 or 0, and read back by the JSON constructor.
 */
using System.Collections;
using SimpleJSON;

public class ThreeLetterHighlightMove : Move
{
    private bool showLetters;

    public ThreeLetterHighlightMove(int _powerNumber, bool _showLetters, Player _player) : base(_powerNumber, _player)
    {
        showLetters = _showLetters;
        IsEndTurnMove = false;
    }

    public ThreeLetterHighlightMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        IsEndTurnMove = false;
        JSONObject dataObject = obj["Data"].AsObject;
        // Any positive number restores true, so only 0 or a negative value reads as false.
        showLetters = dataObject["ShowLetters"].AsInt > 0 ? true : false;
    }

    /// <summary>
    /// Waits on the board's coroutine that runs the game's ApplyMove for this move, so the caller
    /// resumes only after it finishes.
    /// </summary>
    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public bool ShowLetters { get { return showLetters; } }

    public static string TypeCode { get { return "3L"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new ThreeLetterHighlightMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            dataObject["ShowLetters"] = showLetters ? 1 : 0;
            obj["Data"] = dataObject;
            return obj;
        }
    }
}
