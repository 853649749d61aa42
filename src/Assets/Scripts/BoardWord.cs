/*
 * Stores a placed word with its row or column range and its score, and converts it to and from
 * JSON for saving.
 */
using SimpleJSON;

// A word on the board: its letters, where it lies and what it scored.
public class BoardWord
{
    public string word;
    public WordRange range;
    public int score;

    public BoardWord(string _word, bool isRow, int rowCol, int min, int max, int _score)
    {
        word = _word;
        range.isRow = isRow;
        range.rowCol = rowCol;
        range.min = min;
        range.max = max;
        score = _score;
    }

    /// <summary>
    /// Reads the keys Word, Range and Score that AsJSONObject writes, so a saved word rebuilds the
    /// same values.
    /// </summary>
    public BoardWord(JSONObject obj)
    {
        word = obj["Word"];
        range = new WordRange(obj["Range"].AsObject);
        score = obj["Score"].AsInt;
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject result = new JSONObject();
            result["Word"] = word;
            result["Range"] = range.AsJSONObject;
            result["Score"] = score;
            return result;
        }
    }
}
