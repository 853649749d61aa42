using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

// A bundle of items with quantities ({"<itemId or item group id>": quantity}): a reward, a price, the content of an
// offer. Keys may name other item groups, which count as many times as their quantity.
public class ItemGroup
{
    public ItemGroup(JSONObject parent, string key)
    {
        Items = new Dictionary<string, int>();
        foreach (KeyValuePair<string, JSONNode> kvp in parent[key].AsObject)
        {
            Items.Add(kvp.Key, kvp.Value.AsInt);
        }
    }

    public ItemGroup(Dictionary<string, int> _items)
    {
        Items = _items;
    }

    public Dictionary<string, int> Items { get; private set; }

    // The items of this group (nested groups flattened), each with its total quantity for `quantity` groups,
    // in item priority order.
    public List<Tuple<Item, int>> GetItemsDisplay(int quantity = 1)
    {
        Dictionary<Item, int> totals = new Dictionary<Item, int>();
        AddItemsDisplay(totals, quantity);

        return totals.OrderBy(kvp => kvp.Key.Priority).Select(kvp => new Tuple<Item, int>(kvp.Key, kvp.Value)).ToList();
    }

    private void AddItemsDisplay(Dictionary<Item, int> totals, int quantity)
    {
        ItemManager itemManager = GameManager.Instance.itemManager;
        foreach (KeyValuePair<string, int> pair in Items)
        {
            if (itemManager.isItem(pair.Key))
            {
                Item item = itemManager.getItemById(pair.Key);
                int total;
                totals.TryGetValue(item, out total);
                totals[item] = total + pair.Value * quantity;
            }
            else if (itemManager.isItemGroup(pair.Key))
            {
                itemManager.getItemGroupById(pair.Key).AddItemsDisplay(totals, pair.Value * quantity);
            }
        }
    }
}
