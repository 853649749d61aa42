/*
 * Holds the IAP offers built from the "IAPOffer" object of the config, keyed by config id.
 * ApplyConfig must run before the other methods, because the dictionary is null until then.
 * GetIapOffer tries the key first and then scans the offers for a matching ProductId or
 * IapOfferId. GetIapOfferForStoreId scans by ProductId only and logs an error on a miss.
 */
using System.Collections.Generic;
using UnityEngine;

public class IapManager
{
    public Dictionary<string, IapOffer> iapOffers { get; private set; }

    public void ApplyConfig(ConfigManager config)
    {
        // Each call replaces the whole dictionary, and a duplicate id in the config would make Add
        // throw.
        iapOffers = new Dictionary<string, IapOffer>();
        foreach (var kvp in config.GetJsonObject("IAPOffer"))
        {
            string id = kvp.Key;

            iapOffers.Add(id, new IapOffer(id, kvp.Value.AsObject));
        }
    }

    /// <summary>
    /// Linear scan returning the first match; a miss is logged and yields null.
    /// </summary>
    public IapOffer GetIapOfferForStoreId(string productId)
    {
        foreach (var kvp in iapOffers)
        {
            if (kvp.Value.ProductId == productId)
            {
                return kvp.Value;
            }
        }

        BLLogger.LogError("No IAP found with ID: " + productId);
        return null;
    }

    public IapOffer GetIapOffer(string iapId)
    {
        // Offers may not be configured, e.g. when testing in the editor
        if (iapOffers == null)
        {
            return null;
        }

        if (iapId == null)
        {
            return null;
        }

        // A direct key hit is cheapest and is tried before the linear scan.
        if (iapOffers.ContainsKey(iapId))
        {
            return iapOffers[iapId];
        }

        foreach (var kvp in iapOffers)
        {
            // Maybe they're sending product id
            if (kvp.Value.ProductId == iapId)
            {
                return kvp.Value;
            }

            // Maybe the id we get is the offer id itself
            if (kvp.Value.IapOfferId == iapId)
            {
                return kvp.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Throws if ApplyConfig has not run, since iapOffers is still null then.
    /// </summary>
    public void AddNeededAssets()
    {
        foreach (var kvp in iapOffers)
        {
            kvp.Value.AddNeededAssets();
        }
    }
}
