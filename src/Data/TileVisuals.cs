/*
 * Holds the look of one kind of tile, parsed from JSON: a downloadable sprite image and a pair of
 * colours read from the optional Color1 and Color2 HTML strings. AddNeededAssets simply forwards
 * to the sprite's own AddNeededAssets.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class TileVisuals
{
    #region Properties

    public string Id { get; private set; }
    public DownloadableSprite TileImage { get; private set; }
    public Tuple<Color, Color> TileColors { get; private set; }

    #endregion

    #region Constructors

    public TileVisuals(string _id, JSONObject obj)
    {
        this.Id = _id;
        this.TileImage = new DownloadableSprite(obj["TileImage"], AssetType.TilesSprite);

        Color colorOne = Color.cyan;
        Color colorTwo = Color.red;

        // When a key is absent, parsing is skipped, so the first and second colours stay cyan and
        // red.
        if (obj["Color1"] != null)
        {
            ColorUtility.TryParseHtmlString(obj["Color1"], out colorOne);
        }

        if (obj["Color2"] != null)
        {
            ColorUtility.TryParseHtmlString(obj["Color2"], out colorTwo);
        }

        this.TileColors = new Tuple<Color, Color>(colorOne, colorTwo);
    }

    #endregion

    #region Methods

    public void AddNeededAssets()
    {
        this.TileImage.AddNeededAssets();
    }

    #endregion
}
