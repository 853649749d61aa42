using System;
using System.Collections.Generic;
using SimpleJSON;

// A weighted table of rewards: config "DropGroup.<id>" = {"Item1": {"Weight": n, "Reward": <item group>}, ...}.
public class DropGroup
{
    private List<Tuple<int, ItemGroup>> drops = new List<Tuple<int, ItemGroup>>();
    private int totalWeight;

    public DropGroup(JSONObject config)
    {
        foreach (JSONNode node in ConfigManager.ConvertToArray(config))
        {
            JSONObject drop = node.AsObject;
            drops.Add(new Tuple<int, ItemGroup>(drop["Weight"], new ItemGroup(drop, "Reward")));
            totalWeight += drop["Weight"];
        }
    }

    // Picks one reward by weight, with the player's persistent random stream named by the context
    public ItemGroup GetRandomDrop(string context)
    {
        int roll = GameManager.Instance.userData.User.RngManager.GetRandomInt(context, 0, totalWeight);
        foreach (Tuple<int, ItemGroup> drop in drops)
        {
            if (roll < drop.Item1)
            {
                return drop.Item2;
            }
            roll -= drop.Item1;
        }
        return drops[drops.Count - 1].Item2;
    }
}
