/*
 * Holds one purchasable offer parsed from its JSON config entry: the store product id for the
 * current platform, display fields, the granted items and a downloadable image. The items come
 * from the entry's "Items" value through ItemGroup, and the image must be queued with
 * AddNeededAssets before use. ProductId returns the config id, not the platform-specific id read
 * in the constructor.
 */
using UnityEngine;

public class IapOffer
{
    public IapOffer(string id, SimpleJSON.JSONObject config)
    {
        iapOfferId = id;

        // Only Android reads GoogleProductId; every other platform, including the editor, reads
        // AppleProductId.
        if (Application.platform == RuntimePlatform.Android)
        {
            platformProductId = config["GoogleProductId"];
        }
        else
        {
            platformProductId = config["AppleProductId"];
        }

        descriptionText = config["DescriptionText"];

        items = new ItemGroup(config, "Items");

        Priority = config["Priority"];
        Image = new DownloadableSprite(config["Image"], AssetType.MarketingSprite);
        TabIndex = config["TabIndex"];
        PriceString = config["PriceString"];
        Popular = config["Popular"];
        BestDeal = config["BestDeal"];
        AdRemoveDays = config["AdRemoveDays"];
    }

    public string descriptionText { get; private set; }

    public int Priority { get; private set; }

    public ItemGroup Items { get { return items; } }

    public string IapOfferId { get { return iapOfferId; } }

    public DownloadableSprite Image { get; private set; }

    public int TabIndex { get; private set; }

    public string PriceString { get; private set; }

    public bool Popular { get; private set; }

    public bool BestDeal { get; private set; }

    public int AdRemoveDays { get; private set; }

    /// <summary>
    /// Returns the config offer id, so IapManager's store-id lookups compare against config ids.
    /// </summary>
    public string ProductId { get { return iapOfferId; } }

    /// <summary>
    /// Always true; no field is checked.
    /// </summary>
    public bool IsConfigured()
    {
        return true;
    }

    public void AddNeededAssets()
    {
        Image.AddNeededAssets();
    }

    private string iapOfferId;
    private string platformProductId;

    private ItemGroup items;

}
