using System.Collections.Generic;
using SimpleJSON;

public class ShopManager
{
    private Dictionary<string, ShopOffer> offers = new Dictionary<string, ShopOffer>();

    public void ApplyConfig(ConfigManager config)
    {
        offers = new Dictionary<string, ShopOffer>();
        foreach (KeyValuePair<string, JSONNode> kvp in config.GetJsonObject("ShopOffer"))
        {
            offers.Add(kvp.Key, new ShopOffer(kvp.Key, kvp.Value.AsObject));
        }
    }

    // Null when no offer has that id (the champ or outfit is then not for sale)
    public ShopOffer OfferForId(string shopOfferId)
    {
        ShopOffer offer;
        offers.TryGetValue(shopOfferId, out offer);
        return offer;
    }
}
