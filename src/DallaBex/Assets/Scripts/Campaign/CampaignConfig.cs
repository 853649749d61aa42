/*
 * Holds one campaign parsed from config JSON: an ordered node list, texts, a start time and
 * duration, two downloadable images and eligibility filters. Node names are resolved through
 * CampaignConfigManager.Instance during construction, so that manager must be able to resolve
 * those ids by then. IsEligible combines the start check with every filter. AddNeededAssets
 * collects the images of the campaign and of each node.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class CampaignConfig
{
    DownloadableSprite bannerImage;
    DownloadableSprite introImage;

	public CampaignConfig(string id, JSONObject obj)
    {
        nodes = new List<CampaignNode>();

        campaignId              = id;

        // Obtain pointers to the necessary Nodes
        JSONArray nodeNames     = ConfigManager.ConvertToArray(obj["Nodes"].AsObject);
        // Nodes are kept in the order of the converted array. GetNodeIndex and GetLevelNumber
        // count through that order.
        foreach(JSONNode node in nodeNames)
        {
            string nodeName     = node;
            nodes.Add(CampaignConfigManager.Instance.CampaignNodeForId(nodeName));
        }

        mapPrefab               = obj["MapPrefab"];
        campaignName            = obj["Name"];
        campaignDescription     = obj["Description"];
        campaignCompletedText   = obj["CompletedText"];
        campaignExpiredText   = obj["ExpiredText"];

        // Use a timestamp if provided, else Campaign starts when configs downloaded.
        // This is useful for parallel testing, e.g. three distinct campaigns run for a day each
        startTimestamp          = obj["StartDate"] != null ? obj["StartDate"].AsInt : 0;
        duration                = obj["Duration"];

        bannerImage             = new DownloadableSprite(obj["MapBannerImage"], AssetType.MarketingSprite);
        introImage              = new DownloadableSprite(obj["IntroImage"], AssetType.MarketingSprite);

        eligibilityFilters      = new List<Filter>();
        JSONArray filters       = ConfigManager.ConvertToArray(obj["EligibilityFilters"].AsObject);
        // Each converted entry is cast to JSONObject in the foreach and turned into a Filter, and
        // IsEligible requires all of them to pass.
        foreach (JSONObject filter in filters)
        {
            eligibilityFilters.Add(Filter.GetFilter(filter));
        }
	}

    public string mapPrefab { get; private set; }

    public string campaignId { get; private set; }
    public string campaignName { get; private set; }
    public string campaignDescription { get; private set; }
    public string campaignCompletedText { get; private set; }
    public string campaignExpiredText { get; private set; }
    public int startTimestamp { get; private set; }
    public int duration { get; private set; }

    public Sprite BannerImage { get { return bannerImage.Sprite; } }
    public Sprite IntroImage { get { return introImage.Sprite; } }
    public List<Filter> eligibilityFilters { get; private set; }
    public List<CampaignNode> nodes { get; private set; }

    /// <summary>
    /// Matches by nodeId rather than by reference, and returns -1 when the node is not in this
    /// campaign.
    /// </summary>
    public int GetNodeIndex(CampaignNode node)
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].nodeId == node.nodeId)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Starts at 1 and counts only level nodes before the match. Example: for nodes [level A,
    /// treasure, level B], A gives 1 and B gives 2, because the treasure node does not advance the
    /// count. Returns -1 when the node is not found.
    /// </summary>
    public int GetLevelNumber(CampaignLevelNode node)
    {
        int num = 1;
        for(int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].nodeId == node.nodeId)
            {
                return num;
            }
            if( nodes[i] is CampaignLevelNode)
            {
                num++;
            }
        }
        return -1;
    }

    public bool IsEligible(JSONObject userData)
    {
        // Campaign will not be eligible until it's start date
        if(!IsDateStarted())
        {
            return false;
        }

        // via config file, campaign will define filters to apply
        foreach(Filter filter in eligibilityFilters)
        {
            // Stops at the first failing filter. With no filters, only the start date decides.
            if (!filter.DoesApply(userData))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The comparison is strict, so a start equal to the current epoch value does not count as
    /// started yet. With no StartDate the timestamp is 0.
    /// </summary>
    public bool IsDateStarted()
    {
        return Epoch.Current() > startTimestamp;
    }

    /// <summary>
    /// Adds both campaign images, then asks each node for its assets. The base node adds nothing,
    /// and treasure nodes add their chest images.
    /// </summary>
    public void AddNeededAssets()
    {
        bannerImage.AddNeededAssets();
        introImage.AddNeededAssets();

        foreach(CampaignNode node in nodes)
        {
            node.AddNeededAssets();
        }
    }
}
