/*
 * Tracks a user's items by id, with each InventoryItem keeping separate earned and spent totals
 * whose difference is the owned amount. Grants of type XP and ChampXP go to the User and are never
 * stored; other grants raise earned and fire a collect objective event. Purchases go through
 * TrySpendItemGroup, which checks the balance, may ask for confirmation through a popup, and only
 * then records the spend. Because of the popup, the outcome reaches the caller through a callback
 * that can fire later. Item groups can nest, and AddItemGroup multiplies quantities down the tree.
 * Saving and loading go through an "Items" JSON object that skips empty entries.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class Inventory
{
    /// <summary>
    /// Entries are created lazily by the private getters, so reading a visual quantity or handling
    /// a doober can add an empty entry, which is left out of saved JSON.
    /// </summary>
    private Dictionary<string, InventoryItem> items;
    private User user;

    public Inventory(User _user)
    {
        user = _user;
        items = new Dictionary<string, InventoryItem>();
    }

    public Inventory(JSONObject obj, User _user)
    {
        user = _user;
        items = new Dictionary<string, InventoryItem>();
        JSONObject jsonItems = obj["Items"].AsObject;
        foreach (KeyValuePair<string, JSONNode> kvp in jsonItems)
        {
            InventoryItem invItem = new InventoryItem(kvp.Key, kvp.Value.AsObject);
            // Items with zero earned and zero spent are not kept on load.
            if (!invItem.IsEmpty())
            {
                items[kvp.Key] = invItem;
            }
        }
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();
            JSONObject jsonItems = new JSONObject();
            foreach (KeyValuePair<string, InventoryItem> kvp in items)
            {
                if (!kvp.Value.IsEmpty())
                {
                    jsonItems[kvp.Key] = kvp.Value.AsJSONObject;

                }
            }

            obj["Items"] = jsonItems;

            return obj;
        }
    }

    /// <summary>
    /// Compares against QuantityOwned, so doober visual offsets never affect affordability.
    /// </summary>
    public bool HasQuantityOfItemId(string itemId, int quantity)
    {
        return QuantityForItemId(itemId) >= quantity;
    }

    public bool HasQuantityOfItem(Item item, int quantity)
    {
        return HasQuantityOfItemId(item.ItemId, quantity);
    }

    /// <summary>
    /// An unknown id yields 0 without creating an entry.
    /// </summary>
    public int QuantityForItemId(string itemId)
    {
        if (items.ContainsKey(itemId))
        {
            return items[itemId].QuantityOwned;
        }
        return 0;
    }

    public int QuantityForItem(Item item)
    {
        return QuantityForItemId(item.ItemId);
    }

    /// <summary>
    /// Unlike QuantityForItemId, this creates an empty entry for an id not yet present.
    /// </summary>
    public int VisualQuantityForItemId(string itemId)
    {
        InventoryItem invItem = GetInventoryItemById(itemId);
        return invItem.QuantityOwnedVisual;
    }

    private InventoryItem GetInventoryItem(Item item)
    {
        if (!items.ContainsKey(item.ItemId))
        {
            items[item.ItemId] = new InventoryItem(item);
        }

        return items[item.ItemId];
    }

    /// <summary>
    /// Resolves the id through the item manager and keys the entry by the resolved item's ItemId.
    /// </summary>
    private InventoryItem GetInventoryItemById(string itemId)
    {
        Item item = GameManager.Instance.itemManager.getItemById(itemId);

        if (!items.ContainsKey(item.ItemId))
        {
            items[item.ItemId] = new InventoryItem(item);
        }

        return items[item.ItemId];
    }

    public void AddQuantityForItem(Item item, int quantity)
    {
        AddQuantityForItem(new AddItemContext(), item, quantity);
    }

    public void AddQuantityForItem(AddItemContext context, Item item, int quantity)
    {
        // XP and ChampXP amounts go straight to the user and never appear in the item table.
        // ChampXP uses context.Champ, which is null when the parameterless context is used.
        if (item.Type == "XP")
        {
            user.AddXp(quantity);
        }
        else if (item.Type == "ChampXP")
        {
            user.AddChampXp(context.Champ, quantity);
        }
        else {
            // A skin is marked recently bought before its count is raised.
            if (SkinManager.Instance.IsSkinId(item.ItemId))
            {
                user.MarkSkinRecentlyBought(SkinManager.Instance.SkinForId(item.ItemId));
            }
            GetInventoryItem(item).AddQuantity(quantity);
            ObjectiveEvents.RegisterCollectItemEvent(item, quantity);
        }
    }

    public void AddQuantityForItemId(AddItemContext context, string itemId, int quantity)
    {
        AddQuantityForItem(context, GameManager.Instance.itemManager.getItemById(itemId), quantity);
    }

    public void SpendQuantityForItem(Item item, int quantity)
    {
        SpendQuantityForItemId(item.ItemId, quantity);
    }

    public void SpendQuantityForItemId(string itemId, int quantity)
    {
        // No balance check happens here, so spent can exceed earned; TrySpendItemGroup performs
        // the check before reaching this.
        GetInventoryItemById(itemId).Spend(quantity);
        ObjectiveEvents.RegisterSpendItemEvent(itemId, quantity);
    }

    public void AddItemGroup(ItemGroup ig, int quantity)
    {
        AddItemGroup(new AddItemContext(), ig, quantity);
    }

    /// <summary>
    /// Recurses into nested groups with multiplied quantities, for example group {coin:5, sub:2}
    /// with sub {gem:3} at quantity 2 adds 10 coins and recurses with 4, giving 12 gems. Keys that
    /// are neither an item nor a group are skipped.
    /// </summary>
    public void AddItemGroup(AddItemContext context, ItemGroup ig, int quantity)
    {
        Dictionary<string, int> items = ig.Items;
        foreach (var pair in items)
        {

            if (GameManager.Instance.itemManager.isItem(pair.Key))
            {
                AddQuantityForItemId(context, pair.Key, quantity * pair.Value);
            }
            else if (GameManager.Instance.itemManager.isItemGroup(pair.Key))
            {
                ItemGroup childItemGroup = GameManager.Instance.itemManager.getItemGroupById(pair.Key);
                AddItemGroup(context, childItemGroup, pair.Value * quantity);
            }
        }
    }

    public void SpendItemGroup(ItemGroup ig, int quantity, System.Action<bool> didSpendCallback)
    {
        // Spends every top-level entry at quantity times its count and then reports true.
        System.Action spendCallback = () =>
        {
            foreach (var pair in ig.Items)
                {
                    SpendQuantityForItemId(pair.Key, quantity * pair.Value);
                }

                didSpendCallback(true);
        };


        // Check if you're about to spend any gems
        // If so we need to confirm with the user
        if (ig.Items.ContainsKey(Item.HardCurrency) && ig.Items[Item.HardCurrency] > 0)
        {

            UIManager.Instance.OpenConfirmationPopup("Confirm Purchase", "Are you sure you want to spend " + ig.Items[Item.HardCurrency] + " gems?", "BUY", "CANCEL", () =>
            {
                spendCallback();
            }, () =>
            {
                didSpendCallback(false);
            });
        }
        else if (ig.Items.ContainsKey(Item.SoftCurrency) && ig.Items[Item.SoftCurrency] > 0)
        {
            UIManager.Instance.OpenConfirmationPopup("Confirm Purchase", "Are you sure you want to spend " + ig.Items[Item.SoftCurrency] + " coins?", "BUY", "CANCEL", () =>
            {
                spendCallback();
            }, () =>
            {
                didSpendCallback(false);
            });
        }
        else
        {
            // Without gems or coins the spend and the true callback happen synchronously.
            spendCallback();
        }
    }

    /// <summary>
    /// Checks each top-level entry at quantity times its count; an empty group passes.
    /// </summary>
    public bool HasItemGroup(ItemGroup ig, int quantity)
    {
        Dictionary<string, int> items = ig.Items;
        foreach (var pair in items)
        {
            if (!HasQuantityOfItemId(pair.Key, quantity * pair.Value))
            {
                return false;
            }
        }
        return true;
    }

    public void TrySpendItemGroup(ItemGroup ig, int quantity, System.Action<bool> didSpendCallback, string thingBeingBoughtTrackingId, string trackingOrigin)
    {
        if (HasItemGroup(ig, quantity))
        {
            SpendItemGroup(ig, quantity, didSpendCallback);
        }
        else
        {
            // Shows the not-enough popup and reports false at once, without spending anything.
            UIManager.Instance.ShowPopup(MenuPopups.NotEnoughPopup).GetComponent<NotEnoughPopup>().Open(ig, quantity, user, thingBeingBoughtTrackingId, trackingOrigin);
            didSpendCallback(false);
        }
    }

    public void TrySpendItemGroup(ItemGroup ig, int quantity, System.Action onSuccess, System.Action onFailure, string thingBeingBoughtTrackingId, string trackingOrigin)
    {
        TrySpendItemGroup(ig, quantity, (bool didSpend) =>
        {
            if (didSpend)
            {
                onSuccess();
            }
            else
            {
                onFailure();
            }
        }, thingBeingBoughtTrackingId, trackingOrigin);
    }

    /// <summary>
    /// Items are granted only after the price is actually spent, so a cancelled confirmation or a
    /// short balance adds nothing.
    /// </summary>
    public void BuyItemGroupWithItemGroup(ItemGroup items, int itemsQuantity, ItemGroup prices, int pricesQuantity, System.Action<bool> didSpendCallback, string thingBeingBoughtTrackingId, string trackingOrigin)
    {
        TrySpendItemGroup(prices, pricesQuantity, (bool didSpend) =>
        {
            if (didSpend)
            {
                AddItemGroup(items, itemsQuantity);
                didSpendCallback(true);
            }
            else
            {
                didSpendCallback(false);
            }
        }, thingBeingBoughtTrackingId, trackingOrigin);
    }

    public string DebugString()
    {
        return AsJSONObject.ToString();
    }

    /// <summary>
    /// Tops each free item up to its configured amount, for example configured 3 and owned 1 adds
    /// 2, while owning 5 changes nothing. Going through AddQuantityForItem also fires the collect
    /// event.
    /// </summary>
    public void EnsureFreeItems()
    {
        ItemManager itemManager = GameManager.Instance.itemManager;
        Dictionary<Item, int> freeItems = itemManager.GetFreeItems();
        foreach (KeyValuePair<Item, int> kvp in freeItems)
        {
            Item item = kvp.Key;
            int shouldHave = kvp.Value;
            if (!HasQuantityOfItem(item, shouldHave))
            {
                AddQuantityForItem(item, shouldHave - QuantityForItem(item));
            }
        }
    }

    /// <summary>
    /// Doobers change only the visual offset, lowering it on creation and restoring it on
    /// collection; the real owned amount is untouched, and the currency display is then resynced.
    /// </summary>
    public void OnDooberCreated(Item item, int quantity)
    {
        InventoryItem invItem = GetInventoryItem(item);
        invItem.OnDooberCreated(quantity);
        UIManager.Instance.SyncCurrencyCount();
    }

    public void OnDooberCollected(Item item, int quantity)
    {
        InventoryItem invItem = GetInventoryItem(item);
        invItem.OnDooberCollected(quantity);
        UIManager.Instance.SyncCurrencyCount();
    }
}
