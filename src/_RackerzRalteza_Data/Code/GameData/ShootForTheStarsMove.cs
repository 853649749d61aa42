/*
 * Records a power that targets a word, without ending the turn. It holds the word's board range,
 * the word itself and the indexes of letters to reveal. The short constructor makes a placeholder
 * with an empty word and no indexes. The full constructor stores the given list itself, so later
 * changes to that list show up in LettersToShow and in the JSON. AsJSONObject writes Word, Range
 * and LettersToShow under Data, and the JSON constructor reads the same keys back.
 */
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

public class ShootForTheStarsMove : Move
{
    private WordRange range;
    private string word;
    private List<int> lettersToShow;

    public ShootForTheStarsMove(int _powerNumber, Player _player) : base(_powerNumber, _player)
    {
        // Range is left at its default here; only the word and the index list get starting values.
        word = string.Empty;
        lettersToShow = new List<int>();
        IsEndTurnMove = false;
    }

    public ShootForTheStarsMove(int _powerNumber, WordRange _range, string _word, List<int> _lettersToShow, Player _player) : base(_powerNumber, _player)
    {
        range = _range;
        word = _word;
        lettersToShow = _lettersToShow;
        IsEndTurnMove = false;
    }

    public ShootForTheStarsMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        IsEndTurnMove = false;
        JSONObject dataObj = obj["Data"].AsObject;
        word = dataObj["Word"];
        range = new WordRange(dataObj["Range"].AsObject);
        lettersToShow = new List<int>();
        JSONArray lettersArray = dataObj["LettersToShow"].AsArray;

        // Each array element is read as an int in order, so the indexes keep the sequence they
        // were saved in.
        foreach (JSONNode letter in lettersArray)
        {
            lettersToShow.Add(letter.AsInt);
        }
    }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public WordRange Range { get { return range; } }

    public string Word { get { return word; } }

    public List<int> LettersToShow { get { return lettersToShow; } }

    public static string TypeCode { get { return "SS"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new ShootForTheStarsMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            dataObject["Word"] = word;
            // The range writes itself as a nested object, which WordRange's JSON constructor reads
            // back.
            dataObject["Range"] = range.AsJSONObject;
            JSONArray lettersArray = new JSONArray();

            foreach (int letterIndex in lettersToShow)
            {
                lettersArray.Add(letterIndex);
            }

            dataObject["LettersToShow"] = lettersArray;
            obj["Data"] = dataObject;

            return obj;
        }
    }
}
