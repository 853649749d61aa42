using System;
using System.Collections.Generic;
using SimpleJSON;

// The XP given for a move, by how many moves the champ has made in the XP window (User.IncrementAndGetNewChampMoveOccurence):
// config "RewardTier" = {"Item1": {"MaxOccurence": n, "Reward": <item group>}, ...}, in order; the last tier (no
// MaxOccurence) covers every later move.
public class RewardTierManager
{
    private static RewardTierManager instance;

    public static RewardTierManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RewardTierManager();
            }
            return instance;
        }
    }

    private List<Tuple<int, ItemGroup>> moveXpTiers = new List<Tuple<int, ItemGroup>>();

    public void ApplyConfig(ConfigManager config)
    {
        moveXpTiers = new List<Tuple<int, ItemGroup>>();
        foreach (JSONNode node in config.GetJsonArray("RewardTier"))
        {
            JSONObject tier = node.AsObject;
            int maxOccurence = tier["MaxOccurence"] != null ? tier["MaxOccurence"].AsInt : int.MaxValue;
            moveXpTiers.Add(new Tuple<int, ItemGroup>(maxOccurence, new ItemGroup(tier, "Reward")));
        }
    }

    public ItemGroup GetMoveXpRewardForOccurence(int occurence)
    {
        foreach (Tuple<int, ItemGroup> tier in moveXpTiers)
        {
            if (occurence <= tier.Item1)
            {
                return tier.Item2;
            }
        }
        return new ItemGroup(new Dictionary<string, int>());
    }
}
