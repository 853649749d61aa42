/*
 * A prize names the letters it needs and holds an ItemGroup reward read under the "Reward" prefix.
 * Item ids are resolved through the owning collection, so that collection's items must already be
 * built. IsAllOwned is true only when the user holds a nonzero quantity of every listed letter,
 * and also when the list is empty.
 */
using System.Collections.Generic;
using SimpleJSON;

public class LettersCollectionPrize
{
    private string id;
    private List<LettersCollectionItem> items;
    private ItemGroup reward;
    private LettersCollection collection;

    public LettersCollectionPrize(LettersCollection _collection, JSONObject config)
    {
        collection = _collection;

        id = (string)config["Id"];
        items = new List<LettersCollectionItem>();
        string itemList = config["Items"];
        // A missing or empty Items string leaves the prize with no required letters.
        if (!string.IsNullOrEmpty(itemList))
        {
            foreach (string itemId in itemList.Split(new char[]{','}))
            {
                items.Add(collection.GetItem(itemId));
            }
        }

        reward = new ItemGroup(config, "Reward");
    }

    public string Id { get { return id; } }
    public List<LettersCollectionItem> Items { get { return items; } }
    public ItemGroup Reward { get { return reward; } }
    public LettersCollection Collection { get { return collection; } }

    public bool IsAllOwned(User user)
    {
        foreach (LettersCollectionItem item in items)
        {
            if (user.QuantityForItem(item.Item) == 0)
            {
                return false;
            }
        }

        return true;
    }
}
