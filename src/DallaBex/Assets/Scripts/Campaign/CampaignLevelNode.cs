/*
 * A campaign node for a playable level. Besides the base fields it reads a name, description, AI
 * id and victory reward. At construction it turns its Settings id into a GameSettingsConfig
 * through GameSettingsConfigManager.Instance.
 */
using UnityEngine;
using SimpleJSON;

public class CampaignLevelNode : CampaignNode
{
    public CampaignLevelNode(string id, JSONObject obj) : base(id, obj)
    {
        string settingsId = obj["Settings"];
        settings            = GameSettingsConfigManager.Instance.SettingsForId(settingsId);
        name                = obj["Name"];
        description         = obj["Description"];
        campaignAiId        = obj["CampaignAiId"];

        victoryReward       = new ItemGroup(obj, "VictoryReward");
    }

    public string name              { get; private set; }
    public string description       { get; private set; }
    public GameSettingsConfig settings   { get; private set; }
    public string campaignAiId      { get; private set; }

    public ItemGroup victoryReward  { get; private set; }
}
