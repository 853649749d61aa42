/*
 * Tracks the user's progress for every collection in play, keyed by the LettersCollection object
 * and saved under "Progress" by collection id. UpdateCollections runs expiry before start-up. Each
 * expired entry has its unclaimed prizes granted, its letters removed and its letter objectives
 * cleared, and is then dropped. Next, every active collection not yet tracked gets fresh progress.
 * Because of this order, a collection whose release number changed but is still active is ended
 * and restarted with empty progress in the same call.
 */
using System.Collections.Generic;
using SimpleJSON;

public class LettersCollectionsProgress
{
    private User user;
    private Dictionary<LettersCollection, LettersCollectionProgress> inProgressCollections;

    public LettersCollectionsProgress(User _user)
    {
        user = _user;
        inProgressCollections = new Dictionary<LettersCollection, LettersCollectionProgress>();
    }

    public LettersCollectionsProgress(User _user, JSONObject obj)
    {
        user = _user;

        inProgressCollections = new Dictionary<LettersCollection, LettersCollectionProgress>();

        JSONObject Progress = obj["Progress"].AsObject;
        foreach (KeyValuePair<string, JSONNode> kvp in Progress)
        {
            // The dictionary key is whatever the manager returns for the saved id.
            LettersCollection collection = LettersCollectionManager.Instance.GetLettersCollectionWithId(kvp.Key);
            inProgressCollections.Add(collection, new LettersCollectionProgress(user, collection, kvp.Value.AsObject));
        }
    }

    /// <summary>
    /// Returns whichever tracked collection the enumeration yields first, or null when none are
    /// tracked.
    /// </summary>
    public LettersCollection ActiveCollection
    {
        get
        {
            foreach (KeyValuePair<LettersCollection, LettersCollectionProgress> kvp in inProgressCollections)
            {
                return kvp.Key;
            }
            return null;
        }
    }

    /// <summary>
    /// Returns the first tracked collection in the given category, or null.
    /// </summary>
    public LettersCollection GetActiveCollection(string category)
    {
        foreach (KeyValuePair<LettersCollection, LettersCollectionProgress> kvp in inProgressCollections)
        {
            if (kvp.Key.Category == category)
            {
                return kvp.Key;
            }
        }
        return null;
    }

    public List<LettersCollection> ActiveCollections
    {
        get
        {
            List<LettersCollection> list = new List<LettersCollection>();
            foreach (KeyValuePair<LettersCollection, LettersCollectionProgress> kvp in inProgressCollections)
            {
                list.Add(kvp.Key);
            }
            return list;
        }
    }

    public Dictionary<LettersCollection, LettersCollectionProgress> InProgressCollections { get { return inProgressCollections; } }

    /// <summary>
    /// The indexer throws KeyNotFoundException when the collection is not tracked.
    /// </summary>
    public LettersCollectionProgress GetProgress(LettersCollection collection)
    {
        return inProgressCollections[collection];
    }

    public void UpdateCollections()
    {
        ExpireCollections();
        StartCollections();
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();

            JSONObject Progress = new JSONObject();
            foreach (KeyValuePair<LettersCollection, LettersCollectionProgress> kvp in inProgressCollections)
            {
                Progress[kvp.Key.Id] = kvp.Value.AsJSONObject;
            }
            obj["Progress"] = Progress;

            return obj;
        }
    }

    private void ExpireCollections()
    {
        // Expired entries are gathered first because removing from a Dictionary while enumerating
        // it throws InvalidOperationException.
        List<LettersCollectionProgress> expiredProgress = new List<LettersCollectionProgress>();

        foreach (KeyValuePair<LettersCollection, LettersCollectionProgress> kvp in inProgressCollections)
        {
            if (kvp.Value.IsExpired())
            {
                expiredProgress.Add(kvp.Value);
            }
        }

        foreach (LettersCollectionProgress progress in expiredProgress)
        {
            // Rewards are granted before letters are removed because AddUnclaimedRewards checks
            // ownership; in the reverse order no prize would count as earned.
            progress.AddUnclaimedRewards(user);
            progress.RemoveCollectedItems(user);
            user.ObjectivesProgressManager.RemoveLetterRewardsForCollection(progress.collection);
            inProgressCollections.Remove(progress.collection);
        }
    }

    private void StartCollections()
    {
        foreach (LettersCollection collection in LettersCollectionManager.Instance.GetAllLettersCollections())
        {
            if (collection.IsActive() && !inProgressCollections.ContainsKey(collection))
            {
                // New progress starts with no completed prizes and no seen letters.
                inProgressCollections.Add(collection, new LettersCollectionProgress(user, collection));
            }
        }
    }

    /// <summary>
    /// Throws when the prize's collection is not tracked, and adds the prize again if it is already
    /// present.
    /// </summary>
    public void MarkPrizeCompleted(LettersCollectionPrize prize)
    {
        inProgressCollections[prize.Collection].completedPrizes.Add(prize);
    }

    public bool IsPrizeCompleted(LettersCollectionPrize prize)
    {
        // Returns false for an untracked collection instead of throwing.
        return inProgressCollections.ContainsKey(prize.Collection) && inProgressCollections[prize.Collection].completedPrizes.Contains(prize);
    }

    /// <summary>
    /// Flattens the letters of all tracked collections; an expired one stays included until the
    /// next UpdateCollections.
    /// </summary>
    public List<LettersCollectionItem> GetActiveLettersCollectionItems()
    {
        List<LettersCollectionItem> itemsList = new List<LettersCollectionItem>();
        foreach (KeyValuePair<LettersCollection, LettersCollectionProgress> kvp in inProgressCollections)
        {
            foreach (LettersCollectionItem item in kvp.Key.Items)
            {
                itemsList.Add(item);
            }
            
        }
        return itemsList;
    }
}
