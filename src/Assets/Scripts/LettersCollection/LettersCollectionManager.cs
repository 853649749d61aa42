/*
 * Lazily created singleton holding the collections in config order. Lookups scan the list. An item
 * lookup asks each collection in turn and returns the first match, or null. ObjectiveProgress uses
 * that lookup to restore a saved letter reward.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The letter collections from config, under "LettersCollection" keyed by collection id (applied after the ItemManager)
/// </summary>
public class LettersCollectionManager
{
    private static LettersCollectionManager instance;
    public static LettersCollectionManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new LettersCollectionManager();
            }
            return instance;
        }
    }

    private List<LettersCollection> collections = new List<LettersCollection>();

    public void ApplyConfig(ConfigManager configManager)
    {
        // A fresh list is built on each apply, so lists handed out earlier keep the old
        // collections.
        collections = new List<LettersCollection>();
        foreach (KeyValuePair<string, JSONNode> kvp in configManager.GetJsonObject("LettersCollection"))
        {
            collections.Add(new LettersCollection(kvp.Key, kvp.Value.AsObject));
        }
    }

    public void AddNeededAssets()
    {
        foreach (LettersCollection collection in collections)
        {
            collection.AddNeededAssets();
        }
    }

    public IEnumerable<LettersCollection> GetAllLettersCollections()
    {
        // Callers get the manager's own list object.
        return collections;
    }

    public LettersCollection GetLettersCollectionWithId(string id)
    {
        foreach (LettersCollection collection in collections)
        {
            if (collection.Id == id)
            {
                return collection;
            }
        }
        // Null when no collection has this id.
        return null;
    }

    public LettersCollectionItem GetLettersCollectionItemWithId(string id)
    {
        foreach (LettersCollection collection in collections)
        {
            // A null from GetItem means this collection lacks the item, so the search moves on to
            // the next one.
            LettersCollectionItem item = collection.GetItem(id);
            if (item != null)
            {
                return item;
            }
        }
        return null;
    }
}
