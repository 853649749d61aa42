/*
 * ApplyConfig builds lookup tables from config, replacing the previous ones each time, and the
 * getters answer by id. Level and treasure nodes share one table, so a node id used in both
 * sections makes Dictionary.Add throw. campaignIds keeps the order the "Campaign" object is
 * enumerated in, which the dictionary alone does not promise. Lookups return null for unknown ids
 * instead of throwing.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The campaigns and their nodes from config: "CampaignLevelNode" and "CampaignTreasureNode" keyed by node id,
/// "Campaign" keyed by campaign id (config order is the order campaigns are offered in).
/// </summary>
public class CampaignConfigManager
{
    private static CampaignConfigManager instance;
    /// <summary>
    /// Created on first access; lookups find nothing until ApplyConfig has run.
    /// </summary>
    public static CampaignConfigManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CampaignConfigManager();
            }
            return instance;
        }
    }

    private Dictionary<string, CampaignNode> nodes = new Dictionary<string, CampaignNode>();
    private Dictionary<string, CampaignConfig> campaigns = new Dictionary<string, CampaignConfig>();
    /// <summary>
    /// Holds the same ids as the keys of campaigns, in config order; GetAllCampaignIds hands out
    /// this list itself.
    /// </summary>
    private List<string> campaignIds = new List<string>();

    public void ApplyConfig(ConfigManager configManager)
    {
        // Nodes first: a campaign looks its nodes up while it is built
        nodes = new Dictionary<string, CampaignNode>();
        foreach (KeyValuePair<string, JSONNode> kvp in configManager.GetJsonObject("CampaignLevelNode"))
        {
            nodes.Add(kvp.Key, new CampaignLevelNode(kvp.Key, kvp.Value.AsObject));
        }
        foreach (KeyValuePair<string, JSONNode> kvp in configManager.GetJsonObject("CampaignTreasureNode"))
        {
            nodes.Add(kvp.Key, new CampaignTreasureNode(kvp.Key, kvp.Value.AsObject));
        }

        campaigns = new Dictionary<string, CampaignConfig>();
        campaignIds = new List<string>();
        foreach (KeyValuePair<string, JSONNode> kvp in configManager.GetJsonObject("Campaign"))
        {
            campaigns.Add(kvp.Key, new CampaignConfig(kvp.Key, kvp.Value.AsObject));
            campaignIds.Add(kvp.Key);
        }
    }

    /// <summary>
    /// This loop visits campaigns only; no node is visited here directly.
    /// </summary>
    public void AddNeededAssets()
    {
        foreach (KeyValuePair<string, CampaignConfig> kvp in campaigns)
        {
            kvp.Value.AddNeededAssets();
        }
    }

    public CampaignConfig CampaignForId(string campaignId)
    {
        CampaignConfig campaign;
        // TryGetValue leaves campaign null for an unknown id, so callers must check for null; a
        // null id throws ArgumentNullException.
        campaigns.TryGetValue(campaignId, out campaign);
        return campaign;
    }

    public CampaignNode CampaignNodeForId(string nodeId)
    {
        CampaignNode node;
        nodes.TryGetValue(nodeId, out node);
        return node;
    }

    public IEnumerable<string> GetAllCampaignIds()
    {
        return campaignIds;
    }
}
