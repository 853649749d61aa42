/*
 * Records swapping one or more rack tiles. It holds the rack indexes, the letters involved and a
 * flag that the new letters must differ. Whether the swap ends the turn is a constructor argument.
 * AsJSONObject always writes the plural RackIndexes and Letters arrays. The JSON constructor also
 * accepts a single RackIndex or Letter, so either form loads into the same two lists.
 */
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

public class SwapTileMove : Move
{
    private List<int> letterIndexes;
    private List<string> letters;
    private bool guaranteeDifferent;

    public SwapTileMove(int _powerNumber, List<int> _letterIndexes, List<string> _letters, bool _guaranteeDifferent, bool _isEndTurnMove, Player _player) : base(_powerNumber, _player)
    {
        IsEndTurnMove = _isEndTurnMove;
        // Both lists are stored as given, not copied, so the caller and this move share them.
        letterIndexes = _letterIndexes;
        letters = _letters;
        guaranteeDifferent = _guaranteeDifferent;
    }

    public SwapTileMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        JSONObject dataObj = obj["Data"].AsObject;
        letterIndexes = new List<int>();
        // A singular RackIndex takes precedence, and the RackIndexes array is read only when it is
        // absent. For example, {"RackIndex":2} gives the list [2], while {"RackIndexes":[0,4]}
        // gives [0,4].
        if (dataObj["RackIndex"] != null)
        {
            letterIndexes.Add(dataObj["RackIndex"]);
        }
        else
        {
            JSONArray indexesArray = dataObj["RackIndexes"].AsArray;
            foreach (JSONNode index in indexesArray)
            {
                letterIndexes.Add(index);
            }
        }

        // The value is read through SimpleJSON's implicit bool conversion.
        guaranteeDifferent = dataObj["GuaranteeDifferent"];

        letters = new List<string>();
        // Letters follow the same rule as indexes: a single Letter wins over the Letters array.
        if (dataObj["Letter"] != null)
        {
            letters.Add(dataObj["Letter"]);
        }
        else
        {
            JSONArray lettersArray = dataObj["Letters"].AsArray;
            foreach (JSONNode letter in lettersArray)
            {
                letters.Add(letter);
            }
        }
    }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public List<string> Letters { get { return letters; } }

    public List<int> LetterIndexes { get { return letterIndexes; } }

    public bool GuaranteeDifferent { get { return guaranteeDifferent; } }

    public static string TypeCode { get { return "ST"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new SwapTileMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();

            // Indexes and letters are each written in list order, so each list keeps its order
            // when loaded again.
            JSONArray indexesArray = new JSONArray();
            foreach (int index in letterIndexes)
            {
                indexesArray.Add(index);
            }

            dataObject["RackIndexes"] = indexesArray;
            dataObject["GuaranteeDifferent"] = guaranteeDifferent;

            JSONArray lettersArray = new JSONArray();
            foreach (string letter in letters)
            {
                lettersArray.Add(letter);
            }

            dataObject["Letters"] = lettersArray;
            obj["Data"] = dataObject;
            return obj;
        }
    }
}
