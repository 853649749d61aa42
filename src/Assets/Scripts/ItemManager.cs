/*
 * Holds items and item groups from config, each keyed by id. ApplyConfig rebuilds both
 * dictionaries and then marks the manager initialized. Each ItemGroup is given the whole
 * "ItemGroup" object plus its own key. The getters index the dictionaries directly, so isItem and
 * isItemGroup are the way to test an id first.
 */
using System.Collections.Generic;
using SimpleJSON;

public class ItemManager
{
    private Dictionary<string, Item> items = new Dictionary<string, Item>();
    private Dictionary<string, ItemGroup> itemGroups = new Dictionary<string, ItemGroup>();

    public bool IsInitialized { get; private set; }

    public void ApplyConfig(ConfigManager config)
    {
        items = new Dictionary<string, Item>();
        foreach (KeyValuePair<string, JSONNode> kvp in config.GetJsonObject("Item"))
        {
            items.Add(kvp.Key, new Item(kvp.Key, kvp.Value.AsObject));
        }

        itemGroups = new Dictionary<string, ItemGroup>();
        JSONObject groups = config.GetJsonObject("ItemGroup");
        foreach (KeyValuePair<string, JSONNode> kvp in groups)
        {
            itemGroups.Add(kvp.Key, new ItemGroup(groups, kvp.Key));
        }

        // This is set only after both dictionaries are filled, and it stays true when the config
        // is applied again.
        IsInitialized = true;
    }

    public void AddNeededAssets()
    {
        foreach (var kvp in items)
        {
            kvp.Value.AddNeededAssets();
        }
    }

    public Item getItemById(string itemId)
    {
        // An unknown id throws KeyNotFoundException instead of returning null.
        return items[itemId];
    }

    public bool isItem(string id)
    {
        return items.ContainsKey(id);
    }

    public bool isItemGroup(string id)
    {
        return itemGroups.ContainsKey(id);
    }

    public ItemGroup getItemGroupById(string id)
    {
        return itemGroups[id];
    }

    public Dictionary<Item, int> GetFreeItems()
    {
        Dictionary<Item, int> freeItems = new Dictionary<Item, int>();
        foreach (var kvp in items)
        {
            // Only items with a positive free quantity are listed, mapped to that quantity.
            if (kvp.Value.FreeQuantity > 0)
            {
                freeItems.Add(kvp.Value, kvp.Value.FreeQuantity);
            }
        }
        return freeItems;
    }
}
