/*
 * Builds one letters collection from its config: sprites, a category, the letter items, the
 * prizes, an optional grand prize, an activation window and a release number. Items are parsed
 * before prizes, because each prize resolves its item ids through GetItem on this collection.
 * IsActive checks the date window against Epoch.Current(). GetEarnedRewards scans the regular
 * prizes for ones whose letters the user fully owns. AddNeededAssets passes sprite registration
 * down to the collection's sprites and to each item.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class LettersCollection
{
    private string id;
    private DownloadableSprite ownedImage;
    private DownloadableSprite unownedImage;
    private string category;
    private bool isActive;
    private int activationDate;
    private int expirationDate;
    private int releaseNumber;

    private DownloadableSprite marketingButton;
    private DownloadableSprite topMarketing;
    private DownloadableSprite bottomMarketing;
    private string description;
    private string title;

    private List<LettersCollectionItem> items;
    private List<LettersCollectionPrize> prizes;
    private LettersCollectionPrize grandPrize;

    public LettersCollection(string _id, JSONObject config)
    {
        id = _id;
        ownedImage = new DownloadableSprite(config["OwnedImage"], AssetType.TilesSprite);
        unownedImage = new DownloadableSprite(config["UnownedImage"], AssetType.TilesSprite);
        category = config["Category"];

        items = new List<LettersCollectionItem>();
        prizes = new List<LettersCollectionPrize>();
        JSONArray array = ConfigManager.ConvertToArray(config["Letters"].AsObject);
        foreach (JSONNode node in array)
        {
            items.Add(new LettersCollectionItem(this, node.AsObject));
        }

        // Prizes must come after Letters, because their comma-separated item ids are looked up in
        // items; an id that is not among the Letters becomes a null entry in that prize.
        JSONArray prizeArray = ConfigManager.ConvertToArray(config["Prizes"].AsObject);
        foreach (JSONNode node in prizeArray)
        {
            prizes.Add(new LettersCollectionPrize(this, node.AsObject));
        }
        
        grandPrize = null;
        // GrandPrize stays null when the key is absent, and it is kept apart from prizes, so
        // GetPrize and GetEarnedRewards never return it.
        if (config["GrandPrize"] != null)
        {
            grandPrize = new LettersCollectionPrize(this, config["GrandPrize"].AsObject);
        }

        // A missing IsActive flag defaults to true; this flag only feeds TimeUntilExpiration,
        // while IsActive() uses the dates alone.
        if (config["IsActive"] == null)
        {
            isActive = true;
        }
        else
        {
            isActive = config["IsActive"];
        }

        // Both dates are compared with Epoch.Current(), and a value of 100 or less means that side
        // of the window is unbounded.
        activationDate = config["ActivationDate"];
        expirationDate = config["ExpirationDate"];
        releaseNumber = config["ReleaseNumber"];

        marketingButton = new DownloadableSprite(config["MarketingButton"], AssetType.MarketingSprite);
        topMarketing = new DownloadableSprite(config["TopMarketing"], AssetType.MarketingSprite);
        bottomMarketing = new DownloadableSprite(config["BottomMarketing"], AssetType.MarketingSprite);
        description = config["Description"];
        title = config["Title"];
    }

    public string Id  { get { return id; } }
    public Sprite OwnedImage { get { return ownedImage.Sprite; } }
    public Sprite UnownedImage { get { return unownedImage.Sprite; } }
    public string Category { get { return category; } }

    public List<LettersCollectionItem> Items { get { return items; } }
    public List<LettersCollectionPrize> Prizes { get { return prizes; } }
    public LettersCollectionPrize GrandPrize {  get { return grandPrize; } }
    public int ReleaseNumber { get { return releaseNumber; } }

    public Sprite MarketingButton
    {
        get
        {
            return marketingButton.Sprite;
        }
    }

    public Sprite TopMarketingSprite
    {
        get
        {
            return topMarketing.Sprite;
        }
    }

    public Sprite BottomMarketingSprite
    {
        get
        {
            return bottomMarketing.Sprite;
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
    }

    public string Title
    {
        get
        {
            return title;
        }
    }

    /// <summary>
    /// For example, with activationDate 5000 and a current time of 4000 the result is false; with
    /// both dates at 0 the result is always true.
    /// </summary>
    public bool IsActive()
    {
        if (activationDate > 100 && Epoch.Current() < activationDate)
        {
            return false;
        }

        if (expirationDate > 100 && expirationDate < Epoch.Current())
        {
            return false;
        }

        return true;
    }

    public bool HasExpiration()
    {
        return expirationDate > 100;
    }

    /// <summary>
    /// For example, with expirationDate 10000 and a current time of 9400 the result is 600. It
    /// returns 0 when the config flag is off, when no expiration is set, or when the date has
    /// already passed.
    /// </summary>
    public int TimeUntilExpiration()
    {
        if (!isActive)
        {
            return 0;
        }

        if (expirationDate <= 100)
        {
            // no time for expiration
            return 0;
        }

        if (expirationDate < Epoch.Current())
        {
            return 0;
        }

        return (expirationDate - Epoch.Current());
    }

    /// <summary>
    /// Linear scan that returns the first item with a matching Id, or null when none match.
    /// </summary>
    public LettersCollectionItem GetItem(string id)
    {
        foreach (LettersCollectionItem item in items)
        {
            if (item.Id == id)
            {
                return item;
            }
        }

        return null;
    }

    public LettersCollectionPrize GetPrize(string id)
    {
        foreach (LettersCollectionPrize prize in prizes)
        {
            if (prize.Id == id)
            {
                return prize;
            }
        }

        return null;
    }

    /// <summary>
    /// A prize with an empty item list counts as earned, because IsAllOwned has nothing to reject.
    /// </summary>
    public List<LettersCollectionPrize> GetEarnedRewards(User user)
    {
        List<LettersCollectionPrize> earnedPrize = new List<LettersCollectionPrize>();
        foreach (LettersCollectionPrize prize in prizes)
        {
            if (prize.IsAllOwned(user))
            {
                earnedPrize.Add(prize);
            }
        }

        return earnedPrize;
    }

    /// <summary>
    /// Registers the five collection sprites and each letter's own sprites; prize reward assets are
    /// not touched here.
    /// </summary>
    public void AddNeededAssets()
    {
        ownedImage.AddNeededAssets();
        unownedImage.AddNeededAssets();
        topMarketing.AddNeededAssets();
        bottomMarketing.AddNeededAssets();
        marketingButton.AddNeededAssets();
        foreach (LettersCollectionItem item in items)
        {
            item.AddNeededAssets();
        }
    }
}
