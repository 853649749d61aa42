/*
 * Records the use of a power that carries a tile count, a move count and a show-letters flag; the
 * move does not end the turn. It is built either from live values or from saved JSON. AsJSONObject
 * adds those three values under Data beside the base fields, so the JSON constructor can read them
 * back.
 */
using System.Collections;
using SimpleJSON;

public class NTileDetectorHighlightMove : Move
{
    private int tileCount;
    private int movesCount;
    private bool showLetters;

    public NTileDetectorHighlightMove(int _powerNumber, int _tileCount, int _movesCount, bool _showLetters, Player _player) : base(_powerNumber, _player)
    {
        tileCount = _tileCount;
        movesCount = _movesCount;
        showLetters = _showLetters;
        IsEndTurnMove = false;
    }

    public NTileDetectorHighlightMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        IsEndTurnMove = false;
        JSONObject dataObject = obj["Data"].AsObject;
        tileCount = dataObject["TileCount"];
        movesCount = dataObject["MovesCount"];
        // The flag is saved as 1 or 0, and any positive value restores true.
        showLetters = dataObject["ShowLetters"].AsInt > 0 ? true : false;
    }

    public override IEnumerator Apply(Game game)
    {
        // Applying waits on a coroutine started on the BoardMechanic singleton. The ApplyMove call
        // binds to this class's own static type, so the game's handling is chosen at compile time.
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public int TileCount { get { return tileCount; } }

    public int MovesCount { get { return movesCount; } }

    public bool ShowLetters { get { return showLetters; } }

    /// <summary>
    /// Static code for this move kind. It is also returned through the virtual GetTypeCode, so it
    /// can be read from a plain Move reference.
    /// </summary>
    public static string TypeCode { get { return "NT"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new NTileDetectorHighlightMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            dataObject["ShowLetters"] = showLetters ? 1 : 0;
            dataObject["TileCount"] = tileCount;
            dataObject["MovesCount"] = movesCount;
            obj["Data"] = dataObject;
            return obj;
        }
    }
}
