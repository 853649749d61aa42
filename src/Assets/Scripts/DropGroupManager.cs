/*
 * Keeps the weighted drop groups from config, keyed by id. ApplyConfig rebuilds them, and
 * IsDropGroup lets callers check an id before GetDropGroup.
 */
using System.Collections.Generic;
using SimpleJSON;

public class DropGroupManager
{
    private Dictionary<string, DropGroup> dropGroups = new Dictionary<string, DropGroup>();

    public void ApplyConfig(ConfigManager config)
    {
        dropGroups = new Dictionary<string, DropGroup>();
        foreach (KeyValuePair<string, JSONNode> kvp in config.GetJsonObject("DropGroup"))
        {
            dropGroups.Add(kvp.Key, new DropGroup(kvp.Value.AsObject));
        }
    }

    public bool IsDropGroup(string id)
    {
        return dropGroups.ContainsKey(id);
    }

    public DropGroup GetDropGroup(string id)
    {
        // An unknown id throws, so check IsDropGroup first.
        return dropGroups[id];
    }
}
