/*
 * Records a word-finder power that does not end the turn and carries no data of its own. It writes
 * an empty Data object beside the base fields and restores itself through the base JSON
 * constructor.
 */
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

public class WordFinderMove : Move
{
    public WordFinderMove(int _powerNumber, Player _player) : base(_powerNumber, _player)
    {
        IsEndTurnMove = false;
    }

    public WordFinderMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        IsEndTurnMove = false;
        JSONObject dataObj = obj["Data"].AsObject;
    }

    /// <summary>
    /// Hands the move to the game's ApplyMove inside a coroutine on the board singleton and waits
    /// for it to finish.
    /// </summary>
    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public static string TypeCode { get { return "WF"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new WordFinderMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            obj["Data"] = dataObject;
            return obj;
        }
    }
}
