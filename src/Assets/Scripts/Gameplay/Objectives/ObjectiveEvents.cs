/*
 * Turns gameplay moments into objective events: each public method builds a JSON metadata object
 * through MakeMetaData, adds its event-specific fields and passes it with an event type name to
 * Register. Register calls the event manager's objective delegate with them. Nothing is kept
 * between calls, and the event is dropped when no handler is subscribed.
 */
using SimpleJSON;

/// <summary>
/// Raises the events that missions count (EventManager.OnObjectiveEvent, listened to by ObjectivesProgressManager).
/// Every event's metadata has "Amount" (what it adds to a mission); ids are flags "Champ_<id>", "Item_<id>", ... = 1,
/// so that an objective's EventFilter can select them.
/// </summary>
public static class ObjectiveEvents
{
    public static void RegisterMakeMoveEvent(NormalMove move, MoveSummary summary)
    {
        // A move counts as one; its points and main word length go along as extra fields that an
        // objective filter can test.
        JSONObject metaData = MakeMetaData(1);
        metaData["Points"] = summary.points;
        metaData["WordLength"] = summary.primaryWord.Length;
        Register("MakeMove", metaData);
    }

    public static void RegisterUsePowerEvent(ChampPower power, Player player)
    {
        JSONObject metaData = MakeMetaData(1);
        metaData["Champ_" + player.Champ.ChampId] = 1;
        metaData["Power_" + power.powerName] = 1;
        Register("UsePower", metaData);
    }

    public static void RegisterCompleteGameEvent(bool didWin, bool didLose)
    {
        JSONObject metaData = MakeMetaData(1);
        // Won and Lost are separate flags, so a game that was neither won nor lost sends 0 for
        // both.
        metaData["Won"] = didWin ? 1 : 0;
        metaData["Lost"] = didLose ? 1 : 0;
        Register("CompleteGame", metaData);
    }

    public static void RegisterCollectItemEvent(Item item, int quantity)
    {
        // The collected quantity is the amount, so picking up 5 of an item advances a matching
        // mission by 5. ObjectiveProgress ignores amounts of zero or less.
        JSONObject metaData = MakeMetaData(quantity);
        metaData["Item_" + item.ItemId] = 1;
        Register("CollectItem", metaData);
    }

    public static void RegisterSpendItemEvent(string itemId, int quantity)
    {
        JSONObject metaData = MakeMetaData(quantity);
        metaData["Item_" + itemId] = 1;
        Register("SpendItem", metaData);
    }

    public static void RegisterAddXpEvent(int xp)
    {
        // The XP gained is itself the amount, e.g. 250 XP moves an XP mission 250 closer to its
        // required amount.
        Register("AddXp", MakeMetaData(xp));
    }

    public static void RegisterAddChampXpEvent(Champ champ, int xp)
    {
        JSONObject metaData = MakeMetaData(xp);
        metaData["Champ_" + champ.ChampId] = 1;
        Register("AddChampXp", metaData);
    }

    public static void RegisterBuyShopItemEvent(ShopOffer offer)
    {
        JSONObject metaData = MakeMetaData(1);
        metaData["Offer_" + offer.ShopOfferId] = 1;
        Register("BuyShopItem", metaData);
    }

    public static void RegisterStartGameEvent(Skin localSkin, string opponentName)
    {
        JSONObject metaData = MakeMetaData(1);
        metaData["Champ_" + localSkin.ChampId] = 1;
        metaData["Skin_" + localSkin.SkinId] = 1;
        Register("StartGame", metaData);
    }

    private static JSONObject MakeMetaData(int amount)
    {
        JSONObject metaData = new JSONObject();
        metaData["Amount"] = amount;
        return metaData;
    }

    private static void Register(string eventType, JSONObject metaData)
    {
        // The null-conditional call means an event raised with no subscribers is simply lost.
        GameManager.Instance.eventManager.OnObjectiveEvent?.Invoke(eventType, metaData);
    }
}
