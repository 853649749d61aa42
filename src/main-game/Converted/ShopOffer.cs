using SimpleJSON;

// Something the shop sells for in-game currency: config "ShopOffer.<id>" = {"Items": <item group>,
// "Prices": <item group>, "IsSale": bool, "IsNew": bool}.
public class ShopOffer
{
    public ShopOffer(string _shopOfferId, JSONObject config)
    {
        ShopOfferId = _shopOfferId;
        Items = new ItemGroup(config, "Items");
        Prices = new ItemGroup(config, "Prices");
        IsSale = config["IsSale"];
        IsNew = config["IsNew"];
    }

    public string ShopOfferId { get; private set; }
    public ItemGroup Items { get; private set; }
    public ItemGroup Prices { get; private set; }
    public bool IsSale { get; private set; }
    public bool IsNew { get; private set; }
}
