/*
 * Builds a table of champs keyed by id from the config's Champs object and answers lookups against
 * it. ApplyConfig replaces the whole table, so lookups see nothing before it runs. The
 * UnknownChamp id must name a loaded champ, or ApplyConfig throws through ChampForId.
 */
using System.Collections.Generic;
using SimpleJSON;

public class ChampManager
{
    private static ChampManager instance;

    private Dictionary<string, Champ> champs = new Dictionary<string, Champ>();

    /// <summary>
    /// Created on first access, with no champs until ApplyConfig runs.
    /// </summary>
    public static ChampManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ChampManager();
            }

            return instance;
        }
    }

    // The champ of a player who has not picked one yet (matchmaking placeholders, new games)
    public Champ UnknownChamp { get; private set; }

    public void ApplyConfig(ConfigManager config)
    {
        champs = new Dictionary<string, Champ>();
        foreach (KeyValuePair<string, JSONNode> kvp in config.GetJsonObject("Champs"))
        {
            champs.Add(kvp.Key, new Champ(kvp.Key, kvp.Value.AsObject));
        }

        UnknownChamp = ChampForId(config.GetString("UnknownChamp"));
    }

    public bool IsChampId(string champId)
    {
        return champs.ContainsKey(champId);
    }

    /// <summary>
    /// Throws UnknownChampException rather than returning null; call IsChampId first when an id may
    /// not exist.
    /// </summary>
    public Champ ChampForId(string champId)
    {
        if (!champs.ContainsKey(champId))
        {
            throw new UnknownChampException("Unknown champ: " + champId);
        }

        return champs[champId];
    }

    public List<Champ> AllChamps()
    {
        // A copy: changing the returned list leaves the manager's table unchanged.
        return new List<Champ>(champs.Values);
    }

    // The champs a player can pick
    public List<Champ> ActiveChamps()
    {
        List<Champ> active = new List<Champ>();
        foreach (Champ champ in champs.Values)
        {
            if (champ.ShowInPicker)
            {
                active.Add(champ);
            }
        }

        return active;
    }

    /// <summary>
    /// Asks each loaded champ to add its assets; does nothing before ApplyConfig.
    /// </summary>
    public void AddNeededAssets()
    {
        foreach (Champ champ in champs.Values)
        {
            champ.AddNeededAssets();
        }
    }
}
