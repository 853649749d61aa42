using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The missions (objectives) from config, under "Objective" keyed by objective id
/// </summary>
public class ObjectiveManager
{
    private static ObjectiveManager instance;
    public static ObjectiveManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ObjectiveManager();
            }
            return instance;
        }
    }

    private Dictionary<string, Objective> objectives = new Dictionary<string, Objective>();

    public void ApplyConfig(ConfigManager configManager)
    {
        objectives = new Dictionary<string, Objective>();
        foreach (KeyValuePair<string, JSONNode> kvp in configManager.GetJsonObject("Objective"))
        {
            objectives.Add(kvp.Key, new Objective(kvp.Key, kvp.Value.AsObject));
        }
    }

    public void AddNeededAssets()
    {
        foreach (KeyValuePair<string, Objective> kvp in objectives)
        {
            kvp.Value.AddNeededAssets();
        }
    }

    /// <summary>
    /// The objective with the given id, or null when the config has no such objective
    /// </summary>
    public Objective ObjectiveForId(string objectiveId)
    {
        Objective objective;
        objectives.TryGetValue(objectiveId, out objective);
        return objective;
    }
}
