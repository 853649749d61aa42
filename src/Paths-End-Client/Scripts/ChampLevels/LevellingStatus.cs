/*
 * Keeps one progression record: the level, the XP earned inside the current level against that
 * level's requirement, and lifetime XP, with requirements taken from a LevelCurveManager. AddXp
 * only accumulates XP and, when the requirement is met, signals level + 1 through the callback.
 * DidLevelUp performs the step, carries leftover XP over, and signals again if the leftover still
 * suffices. At max level the requirement is 0 and XP stops counting toward progress.
 */
using System;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

public class LevellingStatus
{
    private int level;
    private int xpBeyondLevel;
    private int lifetimeXpEarned;
    private int xpNeededForNextLevel;
    private bool isMaxLevel;

    private LevelCurveManager levelCurve;


    private Action<int> didLevelupCallback;

    public LevellingStatus(LevelCurveManager _levelCurve)
    {
        levelCurve = _levelCurve;
        level = 1;
        xpBeyondLevel = 0;
        lifetimeXpEarned = 0;
        xpNeededForNextLevel = levelCurve.GetXpNeededForLevel(level);
        isMaxLevel = false;
        didLevelupCallback = null;
    }

    public LevellingStatus(LevelCurveManager _levelCurve, JSONObject obj)
    {
        level = obj["Level"].AsInt;
        lifetimeXpEarned = obj["LifetimeXp"].AsInt;
        levelCurve = _levelCurve;

        // A record that has progress fields keeps the saved requirement. A record without them is
        // max level if its level reaches the curve's maximum; otherwise it restarts that level at
        // zero progress.
        if (obj["XpBeyondLevel"] != null)
        {
            xpBeyondLevel = obj["XpBeyondLevel"].AsInt;
            xpNeededForNextLevel = obj["XpForNextLevel"].AsInt;
            isMaxLevel = false;
        }
        else if (level >= levelCurve.GetMaxLevel())
        {
            xpBeyondLevel = 0;
            xpNeededForNextLevel = 0;
            isMaxLevel = true;
        }
        else
        {
            xpBeyondLevel = 0;
            xpNeededForNextLevel = levelCurve.GetXpNeededForLevel(level);
            isMaxLevel = false;
        }
    }

    public bool IsMaxLevel
    {
        get
        {
            return isMaxLevel;
        }
    }

    public List<ObjectiveSlot> ObjectiveSlots
    {
        get
        {
            return levelCurve.GetObjectiveSlotsForlevel(level);
        }
    }

    public int LifetimeXpEarned
    {
        get
        {
            return lifetimeXpEarned;
        }
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();

            obj["Level"] = level;
            obj["LifetimeXp"] = lifetimeXpEarned;

            // Progress fields are left out at max level, which sends the loader into its max-level
            // branch.
            if (!isMaxLevel)
            {
                obj["XpBeyondLevel"] = xpBeyondLevel;
                obj["XpForNextLevel"] = xpNeededForNextLevel;
            }

            return obj;
        }
    }

    public void AddXp(int xpToAdd)
    {
        lifetimeXpEarned += xpToAdd;
        if (!isMaxLevel)
        {
            xpBeyondLevel += xpToAdd;
        }

        CheckIfLeveledUp();
    }

    public void DidLevelUp(int newLevel)
    {
        // Ignores stale or repeated signals. Otherwise it advances exactly one level, whatever
        // newLevel is.
        if (level >= newLevel)
        {
            return;
        }

        //Update xp stats
        xpBeyondLevel -= xpNeededForNextLevel;
        level++;

        if (level >= levelCurve.GetMaxLevel())
        {
            isMaxLevel = true;
            xpNeededForNextLevel = 0;
        }
        else
        {
            xpNeededForNextLevel = levelCurve.GetXpNeededForLevel(level);
        }

        // Carry-over example: at level 1 needing 100, AddXp(130) signals 2. This step leaves 30
        // toward level 2's requirement of 150, and the check signals 3 only if 30 reaches it.
        CheckIfLeveledUp();
		GameManager.Instance.userData.User.DidlevelUp();
    }

    public Action<int> DidLevelUpCallback
    {
        set
        {
            didLevelupCallback = value;
        }
    }

    public bool ShouldLevelUp()
    {
        // Meeting the requirement exactly counts, so 100 of 100 qualifies.
        return (!isMaxLevel && xpBeyondLevel >= xpNeededForNextLevel);
    }

    private void CheckIfLeveledUp()
    {
        if (ShouldLevelUp() && didLevelupCallback != null)
        {
            didLevelupCallback(level + 1);
        }
    }

    public int XpEarnedSinceLastLevelUp
    {
        get
        {
            return xpBeyondLevel;
        }
    }

    public int XpRemainingUntilNextLevelUp
    {
        get
        {
            // Clamps to 0 when progress exceeds the requirement, which includes max level, where
            // the requirement is 0.
            if (xpBeyondLevel > xpNeededForNextLevel)
            {
                return 0; //Should level up
            }
            return xpNeededForNextLevel - xpBeyondLevel;
        }
    }

    public int XpRequirementForNextLevel
    {
        get
        {
            return xpNeededForNextLevel;
        }
    }

    public int CurrentLevel
    {
        get
        {
            return level;
        }
    }

    public double GetPercentageXpToNextLevel()
    {
        // Returns 1.0 once the requirement is met, which also avoids dividing by a zero
        // requirement at max level. For example, 30 of 150 gives 0.2.
        if (xpBeyondLevel >= xpNeededForNextLevel)
        {
            return 1.0;
        }

        return (double)xpBeyondLevel / xpNeededForNextLevel;
    }
}
