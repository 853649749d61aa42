/*
 * Represents one letter of a collection, parsed from config. Its Item is resolved through the item
 * manager, and its drop groups come from a comma-separated string. The sprite getters use the
 * letter's own sprite when one is configured and otherwise fall back to the collection's shared
 * sprite. The first non-null result is cached.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class LettersCollectionItem
{
    private string id;
    private Item item;
    private string displayLetter;
    private DownloadableSprite ownedImage;
    private DownloadableSprite unownedImage;
    private LettersCollection collection;
    private Sprite ownedSprite;
    private Sprite unownedSprite;
    private List<string> dropGroups;

    public LettersCollectionItem(LettersCollection _collection, JSONObject config)
    {
        collection = _collection;
        id = (string)config["Id"];

        string itemId = config["ItemId"];
        item = GameManager.Instance.itemManager.getItemById(itemId);
        displayLetter = config["DisplayLetter"];

        ownedImage = new DownloadableSprite(config["OwnedImage"], AssetType.TilesSprite);
        unownedImage = new DownloadableSprite(config["UnownedImage"], AssetType.TilesSprite);

        // The string is split on commas without trimming: "a,b" gives ["a","b"], while "a, b"
        // keeps the leading space in " b".
        dropGroups = new List<string>(((string)config["DropGroups"]).Split(new char[] { ',' }));
    }

    public string Id { get { return id; } }
    public Item Item { get { return item; } }
    public string DisplayLetter { get { return displayLetter; } }
    public List<string> DropGroups { get { return dropGroups; } }
    public LettersCollection Collection { get { return collection; } }

    /// <summary>
    /// The cache is only filled by a non-null sprite, so a null result is looked up again on the
    /// next call.
    /// </summary>
    public Sprite OwnedSprite
    {
        get
        {
            if (ownedSprite == null)
            {
                if (ownedImage.IsConfigured)
                {
                    ownedSprite = ownedImage.Sprite;
                }
                else
                {
                    ownedSprite = collection.OwnedImage;
                }
            }

            return ownedSprite;
        }
    }

    public Sprite UnownedSprite
    {
        get
        {
            if (unownedSprite == null)
            {
                if (unownedImage.IsConfigured)
                {
                    unownedSprite = unownedImage.Sprite;
                }
                else
                {
                    unownedSprite = collection.UnownedImage;
                }
            }

            return unownedSprite;
        }
    }

    /// <summary>
    /// Only the letter's own sprites are registered here; the fallback sprites are registered by
    /// the collection.
    /// </summary>
    public void AddNeededAssets()
    {
        ownedImage.AddNeededAssets();
        unownedImage.AddNeededAssets();
    }
}
