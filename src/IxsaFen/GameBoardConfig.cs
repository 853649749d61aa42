/*
 * Builds a board description from JSON: the width, the height and a list of special tiles. The
 * tile list is gathered from a "SpecialTiles" array scanned by row. Each row may be written either
 * as an array indexed by column or as an object keyed by column number.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class GameBoardConfig
{

    public GameBoardConfig(JSONObject obj)
    {
        Width = (int)obj["Width"];
        Height = (int)obj["Height"];

        this.specialTiles = new List<SpecialBoardTile>();
        // Rows and columns are both scanned from 1 up to the larger dimension, so index 0 is never
        // read. For example, Width 15 and Height 11 scan rows 1 to 15, and columns 1 to 15 in each
        // row.
        int maxWH = Math.Max(this.Width, this.Height);

        JSONNode specialTilesNode = obj["SpecialTiles"];
        JSONArray specialTilesArray = specialTilesNode.AsArray;

        for (int row = 1; row <= maxWH; row++)
        {
            JSONArray rowArray = specialTilesArray[row].AsArray;
            if (rowArray != null)
            {
                for (int col = 1; col <= maxWH; col++)
                {
                    // A null entry marks an ordinary cell, so it adds no tile.
                    if (rowArray[col] == null)
                    {
                        continue;
                    }

                    SpecialBoardTile tile;
                    tile.row = row;
                    tile.column = col;
                    tile.tileType = DesignInformation.TileTypeForString(rowArray[col]);
                    this.specialTiles.Add(tile);
                }

                // A row that was parsed as an array is finished here, so the object form below is
                // tried only for rows that are not arrays.
                continue;
            }

            JSONObject tileDictObject = specialTilesArray[row].AsObject;
            if (tileDictObject == null)
            {
                continue;
            }

            foreach (KeyValuePair<string, JSONNode> child in tileDictObject)
            {
                SpecialBoardTile tile;
                tile.row = row;
                // Each key is parsed as a column number. A key that is not numeric makes
                // Convert.ToInt32 throw a FormatException, which aborts the whole constructor.
                tile.column = System.Convert.ToInt32(child.Key);
                tile.tileType = DesignInformation.TileTypeForString(child.Value);
                this.specialTiles.Add(tile);
            }
        }
    }

    public int Width { get; private set; }
    public int Height { get; private set; }
    public List<SpecialBoardTile> specialTiles { get; private set; }
}
