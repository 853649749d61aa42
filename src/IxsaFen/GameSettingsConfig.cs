/*
 * Reads the turn limit and the rack size from JSON. The board config is attached afterwards
 * through SetBoardConfig, so BoardConfig stays null until that call.
 */
using SimpleJSON;

public class GameSettingsConfig
{
    public GameSettingsConfig(JSONObject obj)
    {
        TurnLimit = (int)obj["TurnLimit"];
        RackSize = (int)obj["RackSize"];
    }

    public void SetBoardConfig(GameBoardConfig config)
    {
        this.BoardConfig = config;
    }

    public int TurnLimit { get; private set; }
    public int RackSize { get; private set; }
    public GameBoardConfig BoardConfig { get; private set; }
}
