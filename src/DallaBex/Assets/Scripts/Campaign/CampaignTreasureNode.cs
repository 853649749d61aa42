/*
 * A campaign node that grants an item reward and shows a closed and an opened chest image. Both
 * images are downloadable sprites, so AddNeededAssets registers them.
 * CampaignConfig.AddNeededAssets reaches this override through the base virtual call.
 */
using UnityEngine;
using SimpleJSON;

public class CampaignTreasureNode : CampaignNode
{
    DownloadableSprite chestClosedImage;
    DownloadableSprite chestOpenedImage;

    public CampaignTreasureNode(string id, JSONObject obj) : base(id, obj)
    {
        reward = new ItemGroup(obj, "Reward");
        chestClosedImage = new DownloadableSprite(obj["ChestClosedImage"], AssetType.MarketingSprite);
        chestOpenedImage = new DownloadableSprite(obj["ChestOpenedImage"], AssetType.MarketingSprite);
    }

    public ItemGroup reward { get; private set; }
    public Sprite ChestClosedImage { get { return chestClosedImage.Sprite; } }
    public Sprite ChestOpenedImage { get { return chestOpenedImage.Sprite; } }

    public override void AddNeededAssets()
    {
        chestClosedImage.AddNeededAssets();
        chestOpenedImage.AddNeededAssets();
    }
}
