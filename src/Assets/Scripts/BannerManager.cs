using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

// The home page's banners: config "Banner.<id>" = {"Type", "Priority", "Asset", "Hidden", "ObjectId"} (BannerElement).
public class BannerManager
{
    private static BannerManager instance;

    public static BannerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new BannerManager();
            }
            return instance;
        }
    }

    private List<BannerElement> elements = new List<BannerElement>();

    public void ApplyConfig(ConfigManager config)
    {
        elements = new List<BannerElement>();
        foreach (KeyValuePair<string, JSONNode> kvp in config.GetJsonObject("Banner"))
        {
            elements.Add(new BannerElement(kvp.Key, kvp.Value.AsObject));
        }
    }

    public void AddNeededAssets()
    {
        foreach (BannerElement element in elements)
        {
            element.AddNeededAssets();
        }
    }

    // The banners that can be shown, by priority ascending (lowest first)
    public List<BannerElement> GetElements()
    {
        return elements.Where(element => element.CanShow()).OrderBy(element => element.priority).ToList();
    }
}
