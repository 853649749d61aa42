using System.Collections.Generic;
using SimpleJSON;

// The champs everyone may play for free, by period: config "ChampRotation" is a list (Item1..ItemN) of
// { "Start": epoch seconds, "Champs": "champId,champId" }; the latest period that has started is the current one.
public class ChampRotationManager
{
    private static ChampRotationManager instance;

    private List<JSONNode> rotations = new List<JSONNode>();

    public static ChampRotationManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ChampRotationManager();
            }

            return instance;
        }
    }

    public void ApplyConfig(ConfigManager config)
    {
        rotations = config.GetList("ChampRotation", (JSONNode node) => node);
    }

    public List<Champ> GetFreeChamps()
    {
        JSONNode current = null;
        foreach (JSONNode rotation in rotations)
        {
            if (rotation["Start"].AsInt <= Epoch.Current() && (current == null || rotation["Start"].AsInt >= current["Start"].AsInt))
            {
                current = rotation;
            }
        }

        List<Champ> freeChamps = new List<Champ>();
        if (current != null)
        {
            foreach (string champId in ((string)current["Champs"]).Split(','))
            {
                freeChamps.Add(ChampManager.Instance.ChampForId(champId.Trim()));
            }
        }

        return freeChamps;
    }
}
