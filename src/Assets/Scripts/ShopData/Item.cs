using SimpleJSON;
using UnityEngine;

// One kind of thing a player can own: a currency, XP, a champ, an outfit, a letter... Built from the config
// object "Item.<ItemId>"; an item group or a price names items by their ItemId.
public class Item
{
    public const string SoftCurrency = "SoftCurrency";
    public const string HardCurrency = "HardCurrency";

    private DownloadableSprite icon;
    private DownloadableSprite shopIcon;
    private DownloadableSprite objectiveIcon;

    public Item(string _itemId, JSONObject config)
    {
        ItemId = _itemId;
        Type = config["Type"];
        Priority = config["Priority"];
        FreeQuantity = config["FreeQuantity"];

        icon = new DownloadableSprite(config["Icon"], AssetType.MaterialsSprite);
        shopIcon = new DownloadableSprite(config["ShopIcon"], AssetType.MaterialsSprite);
        objectiveIcon = new DownloadableSprite(config["ObjectiveIcon"], AssetType.MaterialsSprite);

        HideDoober = config["HideDoober"];
        UseTopBar = config["UseTopBar"];
        DooberLingerDuration = config["DooberLingerDuration"];
        DooberScale = config["DooberScale"] != null ? config["DooberScale"].AsFloat : 1f;
    }

    public string ItemId { get; private set; }

    // "Currency", "XP", "ChampXP", "Champ", "Skin", ...
    public string Type { get; private set; }

    // Display order of the items of a group, lowest first
    public int Priority { get; private set; }

    // How many of this item every player is given for free (Inventory.EnsureFreeItems)
    public int FreeQuantity { get; private set; }

    public Sprite Icon { get { return icon.Sprite; } }
    public Sprite ShopIcon { get { return shopIcon.IsConfigured ? shopIcon.Sprite : Icon; } }
    public Sprite ObjectiveIcon { get { return objectiveIcon.IsConfigured ? objectiveIcon.Sprite : Icon; } }

    public bool HideDoober { get; private set; }
    public bool UseTopBar { get; private set; }
    public float DooberLingerDuration { get; private set; }
    public float DooberScale { get; private set; }

    public void AddNeededAssets()
    {
        icon.AddNeededAssets();
        shopIcon.AddNeededAssets();
        objectiveIcon.AddNeededAssets();
    }
}
