using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A mission slot ("Easy", "Medium", "Hard"): the objectives it picks from, its place in the list,
/// and how long (s) it waits before a new objective once its objective is done or trashed by the player
/// </summary>
public class ObjectiveSlot
{
    public ObjectiveSlot(string id, JSONObject config)
    {
        SlotId = id;
        DisplayOrder = config["DisplayOrder"];
        Cooldown = config["Cooldown"];

        Objectives = new List<Objective>();
        foreach (string objectiveId in ((string)config["Objectives"]).Split(new char[] { ',' }))
        {
            Objectives.Add(ObjectiveManager.Instance.ObjectiveForId(objectiveId));
        }
    }

    public string SlotId { get; private set; }
    public int DisplayOrder { get; private set; }
    public int Cooldown { get; private set; }
    public List<Objective> Objectives { get; private set; }
}
