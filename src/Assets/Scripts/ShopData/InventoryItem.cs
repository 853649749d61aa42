/*
 * Keeps running totals for one item: earned and spent only grow, and the owned amount is their
 * difference. A separate visual offset, never saved, lets the displayed count lag behind the real
 * one while doobers are in flight. For example, earned 10 and spent 3 give owned 7; creating a
 * doober of 2 shows 5, and collecting it shows 7 again.
 */
using UnityEngine;
using SimpleJSON;

public class InventoryItem
{
    private int earned;
    private int spent;
    private int visualDelta;
    private Item item;

    public InventoryItem(Item _item)
    {
        earned = 0;
        spent = 0;
        visualDelta = 0;
        item = _item;
    }

    public InventoryItem(string itemId, JSONObject obj)
    {
        item = GameManager.Instance.itemManager.getItemById(itemId);
        earned = obj["Earned"].AsInt;
        spent = obj["Spent"].AsInt;
        // The visual offset is not saved, so it restarts at 0 after loading.
        visualDelta = 0;
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();
            // Zero totals are left out, so an item with nothing earned or spent serializes as an
            // empty object.
            if (earned != 0)
                obj["Earned"] = earned;
            if (spent != 0)
                obj["Spent"] = spent;
            return obj;
        }
    }

    public bool IsEmpty()
    {
        return earned == 0 && spent == 0;
    }

    public int QuantityOwned
    {
        get
        {
            return earned - spent;
        }
    }

    public int QuantityOwnedVisual
    {
        get
        {
            return earned - spent + visualDelta;
        }
    }

    public int QuantityEverEarned
    {
        get
        {
            return earned;
        }
    }

    public int QuantityEverSpent
    {
        get
        {
            return spent;
        }
    }

    public void AddQuantity(int quantity)
    {
        earned += quantity;
    }

    /// <summary>
    /// Only raises the spent total; owned can drop below zero if callers spend more than they have.
    /// </summary>
    public void Spend(int quantity)
    {
        spent += quantity;
    }

    public void OnDooberCreated(int quantity)
    {
        visualDelta -= quantity;
    }

    public void OnDooberCollected(int quantity)
    {
        visualDelta += quantity;
    }
}
