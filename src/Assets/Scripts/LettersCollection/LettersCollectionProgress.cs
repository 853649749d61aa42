/*
 * Holds one user's state in one collection: completed prizes, the release number seen when the
 * collection started, and the owned letters the user has already seen. The fresh constructor takes
 * the collection's current release number. The JSON constructor restores saved state, matching the
 * grand prize by id as well. When IsExpired is true, the owner calls AddUnclaimedRewards and then
 * RemoveCollectedItems.
 */
using System.Collections.Generic;
using SimpleJSON;

public class LettersCollectionProgress
{
    public List<LettersCollectionPrize> completedPrizes;
    public LettersCollection collection;
    public int releaseNumber;
    public List<LettersCollectionItem> seenItems;
    private User user;

    public LettersCollectionProgress(User _user, LettersCollection _collection)
    {
        completedPrizes = new List<LettersCollectionPrize>();
        collection = _collection;
        user = _user;
        releaseNumber = _collection.ReleaseNumber;
        seenItems = new List<LettersCollectionItem>();
    }

    public LettersCollectionProgress(User _user, LettersCollection _collection, JSONObject obj)
    {
        collection = _collection;
        user = _user;
        completedPrizes = new List<LettersCollectionPrize>();

        // Saved prize ids that match neither a regular prize nor the grand prize are dropped.
        foreach (string prizeId in obj["CompletedPrizes"].AsArray)
        {
            LettersCollectionPrize prize = collection.GetPrize(prizeId);
            if (prize != null)
            {
                completedPrizes.Add(prize);
            }
            else if (collection.GrandPrize != null && collection.GrandPrize.Id == prizeId)
            {
                completedPrizes.Add(collection.GrandPrize);
            }
        }

        // Saves without ReleaseNumber adopt the collection's current value, so IsExpired does not
        // flag them for a release mismatch.
        if (obj["ReleaseNumber"] == null)
        {
            releaseNumber = _collection.ReleaseNumber;
        }
        else
        {
            releaseNumber = obj["ReleaseNumber"];
        }

        seenItems = new List<LettersCollectionItem>();
        JSONArray array = obj["SeenItems"].AsArray;
        foreach (JSONNode node in array)
        {
            // Seen items are resolved by id through the manager, not through this collection's own
            // GetItem.
            seenItems.Add(LettersCollectionManager.Instance.GetLettersCollectionItemWithId(node.Value));
        }
    }

    /// <summary>
    /// Rebuilds the seen list from scratch so that it holds exactly the letters the user currently
    /// owns.
    /// </summary>
    private void MarkAllOwnedItemsAsSeen()
    {
        seenItems = new List<LettersCollectionItem>();
        foreach (LettersCollectionItem item in collection.Items)
        {
            int itemCount = user.QuantityForItem(item.Item);
            if (itemCount > 0)
            {
                seenItems.Add(item);
            }
        }
    }

    /// <summary>
    /// A letter is unseen when the user owns at least one and it is not in seenItems; Contains
    /// compares item references.
    /// </summary>
    public List<LettersCollectionItem> GetUnseenRewards()
    {
        List<LettersCollectionItem> unseenRewards = new List<LettersCollectionItem>();

        foreach (LettersCollectionItem item in collection.Items)
        {
            if (!seenItems.Contains(item) && user.QuantityForItem(item.Item) > 0)
            {
                unseenRewards.Add(item);
            }
        }

        return unseenRewards;
    }

    /// <summary>
    /// Items are appended without a duplicate check, so passing the same item twice stores it
    /// twice. The result is true exactly when the list passed in is non-empty.
    /// </summary>
    public bool MarkSeenRewards(List<LettersCollectionItem> rewards)
    {
        bool dirty = false;
        foreach (LettersCollectionItem item in rewards)
        {
            seenItems.Add(item);
            dirty = true;
        }

        return dirty;
    }

    /// <summary>
    /// Grants each earned prize not yet in completedPrizes through user.AddCompletedPrize; this
    /// method does not add to completedPrizes itself.
    /// </summary>
    public void AddUnclaimedRewards(User user)
    {
        List<LettersCollectionPrize> earnedPrizes = collection.GetEarnedRewards(user);
        foreach (LettersCollectionPrize prize in earnedPrizes)
        {
            if (!completedPrizes.Contains(prize))
            {
                user.AddCompletedPrize(prize);
            }
        }
    }

    /// <summary>
    /// Zeroes the user's stock of each letter by adding the negative count, for example adding -3
    /// when the user holds 3.
    /// </summary>
    public void RemoveCollectedItems(User user)
    {
        foreach (LettersCollectionItem item in collection.Items)
        {
            int itemCount = user.QuantityForItem(item.Item);
            if (itemCount > 0)
            {
                user.AddQuantityForItem(new AddItemContext(), item.Item, -itemCount);
            }
        }
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();
            JSONArray prizes = new JSONArray();
            foreach (LettersCollectionPrize prize in completedPrizes)
            {
                prizes.Add(prize.Id);
            }
            obj["CompletedPrizes"] = prizes;
            // InProgress is written as 1 but is not read back by the JSON constructor.
            obj["InProgress"] = 1;
            obj["ReleaseNumber"] = releaseNumber;

            JSONArray seenItemsArray = new JSONArray();
            foreach (LettersCollectionItem item in seenItems)
            {
                seenItemsArray.Add(item.Id);
            }
            obj["SeenItems"] = seenItemsArray;

            return obj;
        }
    }

    /// <summary>
    /// A differing release number means the collection config has changed since this progress
    /// began, so the progress is treated as expired even while the collection is active.
    /// </summary>
    public bool IsExpired()
    {
        if (releaseNumber != collection.ReleaseNumber)
        {
            return true;
        }

        return !collection.IsActive();
    }
}
