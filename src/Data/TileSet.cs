/*
 * Builds a tile set from a JSON object. The home and away visuals are looked up by id through the
 * TileVisualsManager singleton. The stroke colour is parsed from an HTML colour string, and the UI
 * tile image is wrapped as a downloadable tiles sprite.
 */
using SimpleJSON;
using UnityEngine;

public class TileSet
{
    #region Properties

    public string Id { get; private set; }
    public TileVisuals HomeVisuals { get; private set; }
    public TileVisuals AwayVisuals { get; private set; }
    public DownloadableSprite UITileImage { get; private set; }
    public Color UIStrokeColor { get; private set; }

    #endregion

    #region Constructors

    public TileSet(string _id, JSONObject obj)
    {
        this.Id = _id;

        this.HomeVisuals = TileVisualsManager.Instance.TileVisualsForId(obj["HomeTileSet"]);
        this.AwayVisuals = TileVisualsManager.Instance.TileVisualsForId(obj["AwayTileSet"]);

        Color colour = Color.cyan;
        ColorUtility.TryParseHtmlString(obj["UIStrokeColor"], out colour);
        this.UIStrokeColor = colour;

        // The sprite is only described here; nothing in this constructor starts a download.
        this.UITileImage = new DownloadableSprite(obj["UITileImage"], AssetType.TilesSprite);
    }

    #endregion
}
