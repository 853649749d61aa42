using System.Collections.Generic;
using SimpleJSON;

public class BotPlayer : AIPlayer
{
    public string GameId;
    private int ComeOnlineTime;
    private int LingerTimeBot;
    private int LingerTimeLocal;

    public BotPlayer(string userId, JSONObject obj) : base(userId, obj)
    {
        if (obj["ComeOnlineTime"] == null)
        {
            ComeOnlineTime = 10;
        }
        else
        {
            ComeOnlineTime = obj["ComeOnlineTime"];
        }

        if (obj["LingerTimeBot"] == null)
        {
            LingerTimeBot = 600;
        }
        else
        {
            LingerTimeBot = obj["LingerTimeBot"];
        }

        if (obj["LingerTimeLocal"] == null)
        {
            LingerTimeLocal = 60;
        }
        else
        {
            LingerTimeLocal = obj["LingerTimeLocal"];
        }

        IsSkinJob = true;
    }

    public BotPlayer(string userId, string name, AIPlayerType playerType, bool isSkinJob, float calculationDelay)
        : base(userId, name, playerType, calculationDelay)
    {
        ComeOnlineTime = 10;
        LingerTimeBot = 600;
        LingerTimeLocal = 60;
        IsSkinJob = isSkinJob;
    }

    public bool IsSkinJob { get; private set; }

    public override bool ShouldReject(User user)
    {
        if (user == null)
        {
            return true;
        }
        if (!IsSkinJob)
        {
            return user.ALeft == 0;
        }

        return user.BLeft == 0;
    }

    public UserOnlineStatusData GetOnlineStatus()
    {
        // The AI's online status is based on whether their game partner is
        // active, and the status of their linger time.
        bool isOnline = true;      // We're always online to reject challenges.
        if (IsSkinJob)
        {
            isOnline = false;       // The skin job linger depends on the state of the games with this partner.
            List<LocalGame> gamesActiveWithUser = GameManager.Instance.userData.GetActiveGamesAgainst(UserId);
            foreach (var game in gamesActiveWithUser)
            {
                if (game.gameSummary != null)
                {
                    int localSeconds = game.gameSummary.GetSecondsSinceLastEndTurnMove(game.gameSummary.LocalPlayer);
                    int remoteSeconds = game.gameSummary.GetSecondsSinceLastEndTurnMove(game.gameSummary.RemotePlayer);

                    // An idle bot should go offline quickly.
                    // An idle local player should only keep the bot online for a while.
                    if (0 < remoteSeconds && remoteSeconds < LingerTimeBot)
                    {
                        // The bot played a move recently enough.
                        isOnline = true;
                    }

                    if (ComeOnlineTime < localSeconds && localSeconds < LingerTimeLocal)
                    {
                        // The human player played a move recently enough.
                        isOnline = true;
                    }
                }
            }
        }

        return new UserOnlineStatusData(isOnline, GameId);
    }
}
