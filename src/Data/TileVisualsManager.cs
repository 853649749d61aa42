using System.Collections.Generic;
using SimpleJSON;

// The looks of letter tiles: the tile visuals of config "TileVisuals" (image and colours) and the tile sets of config
// "TileSets" (a home and an away visuals each), by id.
public class TileVisualsManager
{
    private static TileVisualsManager instance;

    private Dictionary<string, TileVisuals> tileVisuals = new Dictionary<string, TileVisuals>();
    private Dictionary<string, TileSet> tileSets = new Dictionary<string, TileSet>();

    public static TileVisualsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TileVisualsManager();
            }
            return instance;
        }
    }

    public void ApplyConfig(ConfigManager configManager)
    {
        tileVisuals = configManager.GetDict("TileVisuals", (KeyValuePair<string, JSONNode> kvp) => new TileVisuals(kvp.Key, kvp.Value.AsObject));
        tileSets = configManager.GetDict("TileSets", (KeyValuePair<string, JSONNode> kvp) => new TileSet(kvp.Key, kvp.Value.AsObject));
    }

    public void AddNeededAssets()
    {
        foreach (TileVisuals visuals in tileVisuals.Values)
        {
            visuals.AddNeededAssets();
        }
        foreach (TileSet tileSet in tileSets.Values)
        {
            tileSet.UITileImage.AddNeededAssets();
        }
    }

    public TileVisuals TileVisualsForId(string id)
    {
        return tileVisuals[id];
    }

    public TileSet TileSetForId(string id)
    {
        return tileSets[id];
    }

    // Two players whose home tiles look the same could not be told apart: the remote one then shows its away tiles.
    public static bool RequiresFallbackVisuals(TileSet localTileSet, TileSet remoteTileSet)
    {
        return localTileSet.HomeVisuals.Id == remoteTileSet.HomeVisuals.Id;
    }
}
