using System.Collections.Generic;
using SimpleJSON;

// The game settings of config "GameSettings", by id: turn limit, rack size and the board ("Board": width, height and
// bonus squares).
public class GameSettingsConfigManager
{
    private static GameSettingsConfigManager instance;

    private Dictionary<string, GameSettingsConfig> settings = new Dictionary<string, GameSettingsConfig>();

    public static GameSettingsConfigManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameSettingsConfigManager();
            }
            return instance;
        }
    }

    public void ApplyConfig(ConfigManager configManager)
    {
        settings = configManager.GetDict("GameSettings", (KeyValuePair<string, JSONNode> kvp) =>
        {
            GameSettingsConfig config = new GameSettingsConfig(kvp.Value.AsObject);
            config.SetBoardConfig(new GameBoardConfig(kvp.Value["Board"].AsObject));
            return config;
        });
    }

    public GameSettingsConfig SettingsForId(string id)
    {
        return settings[id];
    }
}
