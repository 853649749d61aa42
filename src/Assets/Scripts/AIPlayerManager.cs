using System.Collections.Generic;
using SimpleJSON;

// The computer opponents: the bots of config "AIPlayers.Bots" (by user id; SmartMatch opponents), the campaign AIs of
// "AIPlayers.CampaignAIs" (by AI id, each playing with the turn logic its "TurnLogic" names) and the tutorial's bot.
public class AIPlayerManager
{
    public const string TutorialBotUserId = "tutorial_bot";

    private static AIPlayerManager instance;

    private Dictionary<string, AIPlayer> aiPlayersByUserId = new Dictionary<string, AIPlayer>();
    private Dictionary<string, AIPlayer> campaignAIs = new Dictionary<string, AIPlayer>();

    public List<BotPlayer> AllBots { get; private set; }

    public static AIPlayerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AIPlayerManager();
            }
            return instance;
        }
    }

    private AIPlayerManager()
    {
        AllBots = new List<BotPlayer>();
    }

    public void ApplyConfig(ConfigManager configManager)
    {
        AllBots = new List<BotPlayer>();
        aiPlayersByUserId = new Dictionary<string, AIPlayer>();
        campaignAIs = new Dictionary<string, AIPlayer>();

        foreach (KeyValuePair<string, JSONNode> kvp in configManager.GetJsonObject("AIPlayers.Bots"))
        {
            BotPlayer bot = new BotPlayer(kvp.Key, kvp.Value.AsObject);
            AllBots.Add(bot);
            aiPlayersByUserId[bot.UserId] = bot;
        }

        foreach (KeyValuePair<string, JSONNode> kvp in configManager.GetJsonObject("AIPlayers.CampaignAIs"))
        {
            AIPlayer ai = new AIPlayer(kvp.Key, kvp.Value.AsObject);
            ai.SetTurnLogic(AITurnLogicConfigManager.Instance.LogicForId(kvp.Value["TurnLogic"]));
            campaignAIs[kvp.Key] = ai;
            aiPlayersByUserId[ai.UserId] = ai;
        }

        // The tutorial opponent makes no move of its own: the tutorial lays out the board for each turn.
        aiPlayersByUserId[TutorialBotUserId] = new AIPlayer(TutorialBotUserId, TutorialBotUserId, AIPlayerType.AlwaysNull, 0f);
    }

    public void AddNeededAssets()
    {
        foreach (AIPlayer ai in aiPlayersByUserId.Values)
        {
            ai.AddNeededAssets();
        }
    }

    // null for a human player
    public AIPlayer GetAIPlayerForUserId(string userId)
    {
        AIPlayer ai;
        aiPlayersByUserId.TryGetValue(userId, out ai);
        return ai;
    }

    public AIPlayer GetCampaignAiForId(string campaignAiId)
    {
        return campaignAIs[campaignAiId];
    }

    // Bots have no client of their own to report whether they are online: it follows from their games.
    public void UpdateOnlineStatuses()
    {
        foreach (BotPlayer bot in AllBots)
        {
            GameManager.Instance.userData.ForceUpdateOnlineStatus(bot.UserId, bot.GetOnlineStatus());
        }
    }
}
