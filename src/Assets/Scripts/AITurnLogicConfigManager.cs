/*
 * A lazily created singleton. ApplyConfig fills it with the AI turn logics from config, and
 * LogicForId looks one up by id.
 */
using System.Collections.Generic;
using SimpleJSON;

// The turn logics of the campaign AIs (config "AITurnLogic", by id).
public class AITurnLogicConfigManager
{
    private static AITurnLogicConfigManager instance;

    private Dictionary<string, AITurnLogic> logics = new Dictionary<string, AITurnLogic>();

    public static AITurnLogicConfigManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AITurnLogicConfigManager();
            }
            return instance;
        }
    }

    public void ApplyConfig(ConfigManager configManager)
    {
        // Each call builds a new dictionary, so ids dropped from the config disappear rather than
        // linger.
        logics = configManager.GetDict("AITurnLogic", (KeyValuePair<string, JSONNode> kvp) => new AITurnLogic(kvp.Value.AsObject));
    }

    public AITurnLogic LogicForId(string id)
    {
        // An unknown id throws KeyNotFoundException, and so does every id before ApplyConfig runs.
        return logics[id];
    }
}
