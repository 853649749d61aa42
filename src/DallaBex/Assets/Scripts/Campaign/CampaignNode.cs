/*
 * Base campaign node holding an id, prefab name, cooldown and cooldown skip cost read from JSON.
 * AddNeededAssets does nothing here, and subclasses with downloadable images override it.
 */
using UnityEngine;
using SimpleJSON;

public class CampaignNode
{
    public CampaignNode(string id, JSONObject obj)
    {
        nodeId          = id;
        prefabName      = obj["PrefabName"];
        nodeCooldown    = obj["NodeCooldown"];
        cooldownSkipCost = obj["CooldownSkipCost"];
    }

    public string prefabName    { get; private set; }
    public string nodeId        { get; private set; }
    public int nodeCooldown     { get; private set; }
    public int cooldownSkipCost { get; private set; }

    public virtual void AddNeededAssets() { }
}
