/*
 * Tracks a LevellingStatus for each Champ and passes each status's level-up signal on to one
 * external Action<Champ, int>. AddXp and GetChampLevel create statuses on demand. Each status is
 * wired with a closure that calls DidLevelUp for its own champ. Adding XP never raises a level by
 * itself: the status only reports the next level through that chain, and the level changes only
 * when ChampDidLevelUp is called. The map is saved to and loaded from JSON as a Champs object
 * keyed by ChampId.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class ChampLevels
{
    private Dictionary<Champ, LevellingStatus> champLevels;
    private Action<Champ, int> didLevelUpCallback;

    public ChampLevels()
    {
        champLevels = new Dictionary<Champ, LevellingStatus>();
    }

    public ChampLevels(JSONObject obj)
    {
        champLevels = new Dictionary<Champ, LevellingStatus>();

        // Each entry is parsed before its id is checked, so ids that ChampManager does not
        // recognise are read and then dropped, and they are missing from the next AsJSONObject.
        if(obj["Champs"] != null){
            var champs = obj["Champs"].AsObject;
            foreach (var item in champs)
            {
                string champId = item.Key;
                var status = new LevellingStatus(GameManager.Instance.champLevelCurveManager, item.Value.AsObject);
                if(ChampManager.Instance.IsChampId(champId)){
                    Champ champ = ChampManager.Instance.ChampForId(champId);
                    status.DidLevelUpCallback = (newLevel)=>{
                        DidLevelUp(champ, newLevel);
                    };
                    champLevels.Add(champ, status);
                }
            }
        }
    }

    public Action<Champ, int> DidLevelUpCallback
    {
        set
        {
            didLevelUpCallback = value;
        }
    }

    public JSONObject AsJSONObject
    {
        get
        {
            var obj = new JSONObject();

            var champs = new JSONObject();
            foreach (var item in champLevels)
            {
                champs[item.Key.ChampId] = item.Value.AsJSONObject;
            }

            obj["Champs"] = champs;

            return obj;
        }
    }

    /// <summary>
    /// Maps each ChampId to its current level only, with no XP fields, so this shape cannot be
    /// loaded back through the JSON constructor.
    /// </summary>
    public JSONObject SummaryJSONObject
    {
        get
        {
            var obj = new JSONObject();

            foreach (var item in champLevels)
            {
                obj.Add(item.Key.ChampId, item.Value.CurrentLevel);
            }
            return obj;
        }
    }

    public void AddXp(Champ champ, int xpToAdd)
    {
        if(!champLevels.ContainsKey(champ)){
            var status = new LevellingStatus(GameManager.Instance.champLevelCurveManager);
            status.DidLevelUpCallback = (newLevel)=>{
                DidLevelUp(champ, newLevel);
            };
            champLevels.Add(champ, status);
        }
        champLevels[champ].AddXp(xpToAdd);
    }

    public void DidLevelUp(Champ champ, int newLevel){
        if(didLevelUpCallback != null){
            didLevelUpCallback(champ, newLevel);
        }

    }

    /// <summary>
    /// An unseen champ gets a stored level-1 status with zero XP, so even a read adds that champ to
    /// the saved data.
    /// </summary>
    public LevellingStatus GetChampLevel(Champ champ)
    {
        if (!champLevels.ContainsKey(champ))
        {
            var status = new LevellingStatus(GameManager.Instance.champLevelCurveManager);
            status.DidLevelUpCallback = (newLevel) =>
            {
                DidLevelUp(champ, newLevel);
            };
            champLevels.Add(champ, status);
        }
        return champLevels[champ];
    }

    /// <summary>
    /// Applies one level step through the status. A newLevel that is not above the current level is
    /// ignored there, and a larger one still advances by only one level.
    /// </summary>
    public void ChampDidLevelUp(Champ champ, int newLevel){
        GetChampLevel(champ).DidLevelUp(newLevel);
    }

    public int MaxChampLevel()
    {
        var maxChampLevel = 0;

        foreach (var champLevel in champLevels)
        {
            if (champLevel.Value.CurrentLevel > maxChampLevel)
            {
                maxChampLevel = champLevel.Value.CurrentLevel;
            }
        }

        return maxChampLevel;
    }

    /// <summary>
    /// Returns null when no champ is tracked. On a tie the first champ enumerated is kept, because
    /// the test is strictly greater.
    /// </summary>
    public Champ MaxChamp()
    {
        var maxChampLevel = 0;
        Champ maxChamp = null;

        foreach (var champLevel in champLevels)
        {
            if (champLevel.Value.CurrentLevel > maxChampLevel)
            {
                maxChampLevel = champLevel.Value.CurrentLevel;
                maxChamp = champLevel.Key;
            }
        }

        return maxChamp;
    }

    /// <summary>
    /// Returns a list of new level values for each champ that should level up
    /// </summary>
    /// <returns>list of new level values</returns>
    public List<Tuple<Champ, int>> CheckForPendingLevelups(){
        List<Tuple<Champ, int>> values = new List<Tuple<Champ, int>>();
        foreach (var champ in champLevels)
        {
            // Finds statuses that already qualify but have not signalled, such as ones just loaded
            // from JSON, since that constructor does not check for level-ups. Nothing is applied
            // here.
            if(champ.Value.ShouldLevelUp()){
                values.Add(new Tuple<Champ, int>(champ.Key, champ.Value.CurrentLevel + 1));
            }
        }
        return values;

    }
}
