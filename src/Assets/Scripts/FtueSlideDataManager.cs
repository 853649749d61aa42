/*
 * Loads the first-time-user slides from config into a lazily created singleton keyed by slide id.
 * Each slide can register the files it needs, and a slide is returned by its id.
 */
using System.Collections.Generic;
using SimpleJSON;

// The first-time-user slides: config "FtueSlide.<id>" = {"Asset": <marketing sprite>} (FtueSlideData).
public class FtueSlideDataManager
{
    private static FtueSlideDataManager instance;

    public static FtueSlideDataManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new FtueSlideDataManager();
            }
            return instance;
        }
    }

    private Dictionary<string, FtueSlideData> slides = new Dictionary<string, FtueSlideData>();

    public void ApplyConfig(ConfigManager config)
    {
        // Rebuilding replaces the slides from an earlier config instead of adding to them.
        slides = new Dictionary<string, FtueSlideData>();
        foreach (KeyValuePair<string, JSONNode> kvp in config.GetJsonObject("FtueSlide"))
        {
            slides.Add(kvp.Key, new FtueSlideData(kvp.Key, kvp.Value.AsObject));
        }
    }

    /// <summary>
    /// Call this after ApplyConfig; before it the table is empty and nothing gets registered.
    /// </summary>
    public void AddNeededAssets()
    {
        foreach (var kvp in slides)
        {
            kvp.Value.AddNeededAssets();
        }
    }

    public FtueSlideData GetSlideForId(string slideId)
    {
        // An unknown slide id throws KeyNotFoundException.
        return slides[slideId];
    }
}
