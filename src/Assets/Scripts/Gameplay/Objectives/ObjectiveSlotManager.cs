/*
 * Lazily created singleton that keeps slots by id. ApplyConfig rebuilds the dictionary, and each
 * ObjectiveSlot resolves its objective ids through ObjectiveManager while it is built.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The mission slots from config, under "ObjectiveSlot" keyed by slot id (applied after the ObjectiveManager)
/// </summary>
public class ObjectiveSlotManager
{
    private static ObjectiveSlotManager instance;
    public static ObjectiveSlotManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ObjectiveSlotManager();
            }
            return instance;
        }
    }

    private Dictionary<string, ObjectiveSlot> slots = new Dictionary<string, ObjectiveSlot>();

    public void ApplyConfig(ConfigManager configManager)
    {
        // A new dictionary is made on each apply, so slots missing from a reloaded config
        // disappear.
        slots = new Dictionary<string, ObjectiveSlot>();
        foreach (KeyValuePair<string, JSONNode> kvp in configManager.GetJsonObject("ObjectiveSlot"))
        {
            slots.Add(kvp.Key, new ObjectiveSlot(kvp.Key, kvp.Value.AsObject));
        }
    }

    public ObjectiveSlot SlotForId(string slotId)
    {
        ObjectiveSlot slot;
        // An unknown id leaves slot null, and that null is returned as is.
        slots.TryGetValue(slotId, out slot);
        return slot;
    }
}
