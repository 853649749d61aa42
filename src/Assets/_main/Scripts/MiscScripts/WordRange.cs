/*
 * Holds a straight run of grid cells along one row or column, from min to max inclusive, and
 * round-trips it through a JSON object keyed IsRow, RowCol, Min and Max. Coordinates expands it
 * into (row, column) pairs, CompareTo orders ranges by isRow, rowCol, min, then max, and ToString
 * shows one-based positions.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
#region WordRange
public struct WordRange {
    public bool isRow;
    public int rowCol;
    public int min;
    public int max;

    public WordRange(JSONObject obj) {
        // Any positive IsRow value counts as a row; zero or negative means a column.
        this.isRow = obj["IsRow"].AsInt > 0;
        this.rowCol = (int)obj["RowCol"];
        this.min = (int)obj["Min"];
        this.max = (int)obj["Max"];
    }

    public JSONObject AsJSONObject {
        get {
            var result = new JSONObject();
            result ["IsRow"] = isRow ? 1 : 0;
            result ["RowCol"] = rowCol;
            result ["Min"] = min;
            result ["Max"] = max;
            return result;
        }
    }

    public static bool AreEqual(WordRange lhs, WordRange rhs) {
        return
            lhs.isRow == rhs.isRow &&
            lhs.rowCol == rhs.rowCol &&
            lhs.min == rhs.min &&
            lhs.max == rhs.max;
    }

    public List<Tuple<int, int>> Coordinates {
        get {
            var result = new List<Tuple<int, int>>();
            // Bounds are inclusive: min 2, max 4 gives three cells; max below min gives an empty
            // list.
            for (int i = min; i <= max; i++) {
                if (isRow) {
                    result.Add(new Tuple<int, int>(rowCol, i));
                } else {
                    result.Add(new Tuple<int, int>(i, rowCol));
                }
            }
            return result;
        }
    }

    public int CompareTo(WordRange rhs) {
        // False sorts before true, so columns come ahead of rows.
        if (this.isRow.CompareTo(rhs.isRow) != 0)
            return this.isRow.CompareTo(rhs.isRow);
        if (this.rowCol.CompareTo(rhs.rowCol) != 0)
            return this.rowCol.CompareTo(rhs.rowCol);
        if (this.min.CompareTo(rhs.min) != 0)
            return this.min.CompareTo(rhs.min);
        if (this.max.CompareTo(rhs.max) != 0)
            return this.max.CompareTo(rhs.max);
        return 0;
    }

    public override string ToString() {
        return (isRow ? "Row " : "Column ") + (rowCol + 1) + " from " + (min + 1) + " to " + (max + 1);
    }
}
#endregion
