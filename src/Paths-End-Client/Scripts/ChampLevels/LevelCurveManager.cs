/*
 * Holds the per-level tiers read from a config object and answers XP, reward and objective-slot
 * queries by level. loadPlayerLevels reads MaxLevel and then one entry keyed "1" up to that
 * number, and each entry stores a cumulative TotalXpNeeded threshold. GetXpNeededForLevel turns
 * these thresholds into per-level amounts. Levels are 1-based and must lie in 1..MaxLevel, or the
 * list lookup throws.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class LevelCurveManager
{
    private List<PlayerLevelTier> levels;
    private int maxLevel;

    public LevelCurveManager()
    {
    }

    public void ApplyConfig(string key, ConfigManager configManager)
    {
        // Drops the old tiers before reloading from the config entry found under key.
        levels = null;
        loadPlayerLevels(configManager.GetJsonObject(key));
    }

    public void loadPlayerLevels(JSONObject config)
    {
        levels = new List<PlayerLevelTier>();
        maxLevel = config["MaxLevel"].AsInt;

        for (int i = 1; i <= maxLevel; i++)
        {
            JSONObject tierObj = config[i.ToString()].AsObject;
            int xpRequired = tierObj["TotalXpNeeded"].AsInt;

            ItemGroup rewards = new ItemGroup(tierObj, "Rewards");

            List<string> slotIds = new List<string>();

            // Slot ids are split on commas and used without trimming; a missing or empty value
            // leaves an empty list.
            if(!string.IsNullOrEmpty(tierObj["ObjectiveSlots"])){
                slotIds = new List<string>(((string)tierObj["ObjectiveSlots"]).Split(new char[]{','}));
            }

            levels.Add(new PlayerLevelTier(xpRequired, rewards, slotIds));
        }

    }

    /// <summary>
    /// Subtracts the previous tier's cumulative total. With totals of 100 and 250 for levels 1 and
    /// 2, level 1 needs 100 and level 2 needs 150.
    /// </summary>
    public int GetXpNeededForLevel(int level)
    {
        int currentAmoutNeeded = getTierForLevel(level).TotalXpNeeded;
        int prevousAmountNeeded = level == 1 ? 0 : getTierForLevel(level - 1).TotalXpNeeded;
        return currentAmoutNeeded - prevousAmountNeeded;
    }

    public int GetTotalXpNeededForlevel(int level){
        int currentAmoutNeeded = getTierForLevel(level).TotalXpNeeded;
		return currentAmoutNeeded;
    }

    public List<ObjectiveSlot> GetObjectiveSlotsForlevel(int level)
    {
        return getTierForLevel(level).ObjectiveSlots;
    }

    public int GetMaxLevel()
    {
        return maxLevel;
    }

    public ItemGroup GetRewardForLevel(int level)
    {
        return getTierForLevel(level).rewards;
    }

    private PlayerLevelTier getTierForLevel(int level)
    {
        return levels[level - 1];
    }
}

struct PlayerLevelTier
{
    public int TotalXpNeeded;
    public ItemGroup rewards;
    public List<string> objectiveSlotIds;


    private List<ObjectiveSlot> objectiveSlots;

    public PlayerLevelTier(int totalXpNeeded, ItemGroup _rewards, List<string> slotIds)
    {
        TotalXpNeeded = totalXpNeeded;
        rewards = _rewards;
        objectiveSlotIds = slotIds;
        objectiveSlots = null;

    }

    public List<ObjectiveSlot> ObjectiveSlots
    {
        get
        {
            if (objectiveSlots == null)
            {
                objectiveSlots = new List<ObjectiveSlot>();
                // Builds the slots from the stored ids through ObjectiveSlotManager, in the order
                // the ids were listed.
                foreach (var slotId in objectiveSlotIds)
                {
                    objectiveSlots.Add(ObjectiveSlotManager.Instance.SlotForId(slotId));
                }
            }
            return objectiveSlots;
        }
    }
}
