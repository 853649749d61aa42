/*
 * Holds a slide's id and a marketing sprite built from its config, and passes asset requests
 * through to that sprite.
 */
using UnityEngine;
using SimpleJSON;

public class FtueSlideData
{
    public FtueSlideData(string _slideId, JSONObject config)
    {
        slideId = _slideId;
        // Only the "Asset" entry of config is read; any other keys are ignored.
        slideAsset = new DownloadableSprite(config["Asset"], AssetType.MarketingSprite);
    }

    public string slideId { get; private set; }
    public Sprite SlideSprite
    {
        get
        {
            return slideAsset.Sprite;
        }
    }

    private DownloadableSprite slideAsset;

    public void AddNeededAssets()
    {
        slideAsset.AddNeededAssets();
    }
}
