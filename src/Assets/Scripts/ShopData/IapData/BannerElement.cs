/*
 * Describes one marketing banner parsed from a JSON config entry: its type, priority, hidden flag,
 * object id and a downloadable sprite. The sprite is only reachable after AddNeededAssets has
 * queued it. CanShow hides a banner that is flagged hidden or whose type could not be read.
 */
using System;
using UnityEngine;
using SimpleJSON;

public struct BannerElement
{
    /// <summary>
    /// In a struct constructor, : this() zero-initializes all fields first, so the auto-property
    /// setters can be called.
    /// </summary>
    public BannerElement(string _bannerId, JSONObject config) : this()
    {
        bannerId = _bannerId;
        // A missing or unrecognized Type string falls back to Unknown, which CanShow treats as not
        // showable.
        try
        {
            type = ((string)config["Type"]).ToEnum<BannerType>();
        }
        catch (Exception)
        {
            type = BannerType.Unknown;
        }

        priority = config["Priority"];
        bannerAsset = new DownloadableSprite(config["Asset"], AssetType.MarketingSprite);
        hidden = config["Hidden"];
        objectId = config["ObjectId"];
    }

    public string bannerId { get; private set; }
    public BannerType type { get; private set; }
    public Sprite BannerSprite { get { return bannerAsset.Sprite; } }
    public int priority { get; private set; }
    public bool hidden { get; private set; }
    public string objectId { get; private set; }
    
    public bool CanShow()
    {
        return !hidden && type != BannerType.Unknown;
    }

    public void AddNeededAssets()
    {
        bannerAsset.AddNeededAssets();
    }

    private DownloadableSprite bannerAsset;
}
