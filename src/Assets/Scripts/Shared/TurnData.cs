/*
 * Records the letters placed on the board in one turn, each with a column and row, and converts
 * them to and from a JSON array of objects keyed letter, column and row. A turn is built either by
 * parsing such an array or by adding and removing letters cell by cell, and the same list feeds
 * the string builders and the serializer. An empty turn is written as a single entry whose fields
 * are the text "null", which the static IsEmptyTurn checks look for.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class TurnData
{
    private static readonly string COLUMN = "column";
    private static readonly string ROW = "row";
    private static readonly string LETTER = "letter";

    private List<TurnLetterData> letterUsed = new List<TurnLetterData>();
    public TurnData()
    {
    }
    public TurnData(string _turnDataInfo)
    {   
        // The text must parse to a JSON array; otherwise the cast gives null and SetVariables has
        // nothing to iterate.
        JSONArray _json = JSON.Parse(_turnDataInfo) as JSONArray;
        SetVariables(_json);
    }

    public TurnData(JSONArray _json)
    {
        SetVariables(_json);
    }

    public List<TurnLetterData> LetterUsed => letterUsed;

    /// <summary>
    /// Each element must hold letter, column and row; parsing a serialized empty turn adds one
    /// entry whose letter is "null".
    /// </summary>
    private void SetVariables(JSONArray _json)
    {
        for (int i = 0; i < _json.Count; i++)
        {
            string _letter = (string)_json[i][LETTER];
            int _col = (int)_json[i][COLUMN];
            int _row = (int)_json[i][ROW];

            TurnLetterData _tempLetterData = new TurnLetterData(_letter, _col, _row);
            letterUsed.Add(_tempLetterData);
        }
    }

    /// <summary>
    /// A letter starting with '&amp;' contributes only that '&amp;', other letters are appended
    /// whole, so "c", "&amp;a", "t" gives "c&amp;t". Every letter must be non-empty because index 0
    /// is read.
    /// </summary>
    public string GetBagLetterUsed()
    {
        string _word = string.Empty;
        for (int i = 0; i < letterUsed.Count; i++)
        {
            if (letterUsed[i].letter[0] == '&')
            {
                _word += letterUsed[i].letter[0];
            }
            else
            {
                _word += letterUsed[i].letter;
            }
        }
        return _word;
    }

    /// <summary>
    /// For a letter starting with '&amp;' the second character is used instead, so "c", "&amp;a",
    /// "t" gives "cat".
    /// </summary>
    public string GetBoardLetterUsed()
    {
        string _word = string.Empty;
        for (int i = 0; i < letterUsed.Count; i++)
        {
            if (letterUsed[i].letter[0] == '&')
            {
                _word += letterUsed[i].letter[1];
            }
            else
            {
                _word += letterUsed[i].letter;
            }
        }
        return _word;
    }

    public string GetString()
    {
        return SerializeToJsonArray().ToString();
    }

    public JSONArray GetAsJsonArray()
    {
        return SerializeToJsonArray();
    }

    private JSONArray SerializeToJsonArray()
    {
        JSONArray _json = new JSONArray();

        // With no letters, one placeholder object of "null" strings is written rather than an
        // empty array, matching what IsEmptyTurn expects.
        if (LetterUsed.Count == 0)
        {
            JSONObject _letter = new JSONObject();
            _letter.Add(LETTER, "null");
            _letter.Add(COLUMN, "null");
            _letter.Add(ROW, "null");
            _json.Add(_letter);
            return _json;
        }

        for (int i = 0; i < letterUsed.Count; i++)
        {
            JSONObject _letter = new JSONObject();
            _letter.Add(LETTER, letterUsed[i].letter);
            _letter.Add(COLUMN, letterUsed[i].column);
            _letter.Add(ROW, letterUsed[i].row);

            _json.Add(_letter);
        }
        return _json;
    }

    /// <summary>
    /// A cell that already holds a letter keeps it and the new letter is ignored, so each cell
    /// appears at most once.
    /// </summary>
    public void AddLetterToTurn(string _letter, int _column, int _row)
    {
        TurnLetterData _newTurnLetterData = GetLetterAtIndex(_column, _row);
        if (_newTurnLetterData == null)
        {
            _newTurnLetterData = new TurnLetterData(_letter, _column, _row);
            letterUsed.Add(_newTurnLetterData);
        }
    }

    public void RemoveLetterFromTurn(int _column, int _row)
    {
        TurnLetterData _newTurnLetterData = GetLetterAtIndex(_column, _row);
        if (_newTurnLetterData != null)
        {
            letterUsed.Remove(_newTurnLetterData);
        }
    }

    public void ClearAllLetters()
    {
        letterUsed.Clear();
    }

    /// <summary>
    /// Linear search that returns the first entry at that column and row, or null.
    /// </summary>
    private TurnLetterData GetLetterAtIndex(int _column, int _row)
    {
        for (int i = 0; i < letterUsed.Count; i++)
        {
            if (letterUsed[i].row == _row && letterUsed[i].column == _column)
            {
                return letterUsed[i];
            }
        }
        return null;
    }

    public static bool IsEmptyTurn(JSONArray _turn)
    {
        // An empty array, a missing letter key, or the "null" placeholder all count as an empty
        // turn.
        if (_turn.Count == 0 || _turn[0][LETTER] == null || _turn[0][LETTER].Value == "null")
        {
            return true;
        }

        return false;
    }

    public static bool IsEmptyTurn(TurnData _turn)
    {
        // Only the parsed placeholder counts here; a turn with no letters at all returns false.
        if (_turn.letterUsed.Count > 0 && _turn.letterUsed[0].letter == "null")
        {
            return true;
        }

        return false;
    }
}

public class TurnLetterData
{
    public readonly string letter;
    public readonly int column;
    public readonly int row;

    public TurnLetterData(string _letter, int _column, int _row)
    {
        letter = _letter;
        column = _column;
        row = _row;
    }
    public string Letter
    {
        get
        {
            // Drops the '&' only for two-character letters, so "&a" reads as "a".
            if (letter.Length == 2 && letter[0] == '&')
            {
                return letter[1].ToString();
            }
            return letter;
        }
    }
}
