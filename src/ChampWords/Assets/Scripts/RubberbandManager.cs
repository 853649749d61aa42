using System.Collections.Generic;
using SimpleJSON;

// How the rack refill helps a player who is behind and holds back one who is ahead (config "Rubberband.Tiers"): the
// last tier whose MinScoreDifference the player's lead reaches says how many candidate draws to rank ("Racks") and
// which one, counted from the most playable, the player gets ("RackIndex"). Below every tier, a plain draw.
public class RubberbandManager
{
    private static RubberbandManager instance;

    private List<RubberbandTier> tiers = new List<RubberbandTier>();

    public static RubberbandManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RubberbandManager();
            }
            return instance;
        }
    }

    public void ApplyConfig(ConfigManager configManager)
    {
        tiers = configManager.GetList("Rubberband.Tiers", (JSONNode node) => new RubberbandTier(node.AsObject));
        tiers.Sort((a, b) => a.minScoreDifference.CompareTo(b.minScoreDifference));
    }

    public int GetNumberOfRacks(int scoreDifference)
    {
        RubberbandTier tier = TierFor(scoreDifference);
        return tier == null ? 1 : tier.racks;
    }

    public int GetRackIndex(int scoreDifference)
    {
        RubberbandTier tier = TierFor(scoreDifference);
        return tier == null ? 1 : tier.rackIndex;
    }

    private RubberbandTier TierFor(int scoreDifference)
    {
        RubberbandTier found = null;
        foreach (RubberbandTier tier in tiers)
        {
            if (scoreDifference >= tier.minScoreDifference)
            {
                found = tier;
            }
        }
        return found;
    }

    private class RubberbandTier
    {
        public int minScoreDifference;
        public int racks;
        public int rackIndex;

        public RubberbandTier(JSONObject obj)
        {
            minScoreDifference = obj["MinScoreDifference"].AsInt;
            racks = obj["Racks"].AsInt;
            rackIndex = obj["RackIndex"].AsInt;
        }
    }
}
