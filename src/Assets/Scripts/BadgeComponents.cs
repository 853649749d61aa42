/*
 * Keeps per-category badge counts and sums them into ApplicationBadge. Both constructors fill the
 * counts and then call ResetFromAppLaunch, which zeroes the blast and nudge counts and calls
 * RecomputeBadge. So saved UnreadBlasts and UnreadNudges values never outlive the constructor.
 * RecomputeBadge reads game and chat counts from GameManager each time it runs, and AsJSONObject
 * recomputes before it serializes.
 */
using UnityEngine;

public class BadgeComponents
{
    int YourMoveGames;
    int SeeWhoWonGames;
    int UnreadUserChats;
    int UnreadBlasts;
    int UnreadNudges;

    public BadgeComponents(SimpleJSON.JSONObject obj)
    {
        YourMoveGames = obj["YourMoveGames"];
        SeeWhoWonGames = obj["SeeWhoWonGames"];
        UnreadUserChats = obj["UnreadUserChats"];
        UnreadBlasts = obj["UnreadBlasts"];
        UnreadNudges = obj["UnreadNudges"];
        ResetFromAppLaunch();
    }

    public BadgeComponents()
    {
        YourMoveGames = 0;
        SeeWhoWonGames = 0;
        UnreadUserChats = 0;
        UnreadBlasts = 0;
        UnreadNudges = 0;
        ResetFromAppLaunch();
    }

    public int ApplicationBadge { get; private set; }

    public void RecomputeBadge()
    {
        YourMoveGames = GameManager.Instance.userData.GetMatchesIdsWhereIsMyTurn().Count;
        SeeWhoWonGames = GameManager.Instance.userData.GetMatchesIdsForSeeWhoWon().Count;
        
        
        // When User or its ChatManager is null, the chat count is set to zero instead of keeping a
        // stale value.
        if (GameManager.Instance.userData != null && GameManager.Instance.userData.User != null && GameManager.Instance.userData.User.ChatManager != null)
        {
            UnreadUserChats = GameManager.Instance.userData.User.ChatManager.GetUnreadCountForAllUsers();    
        }
        else
        {
            UnreadUserChats = 0;
        }
        
        // For example, 2 your-move games, 1 see-who-won game and 3 unread chats with blasts and
        // nudges at zero give a badge of 6.
        ApplicationBadge = YourMoveGames + SeeWhoWonGames + UnreadUserChats + UnreadBlasts + UnreadNudges;
    }

    public void ResetFromAppLaunch()
    {
        UnreadBlasts = 0;
        UnreadNudges = 0;
        RecomputeBadge();
    }

    public SimpleJSON.JSONObject AsJSONObject
    {
        get
        {
            RecomputeBadge();
            SimpleJSON.JSONObject obj = new SimpleJSON.JSONObject();
            obj["YourMoveGames"] = YourMoveGames;
            obj["SeeWhoWonGames"] = SeeWhoWonGames;
            obj["UnreadUserChats"] = UnreadUserChats;
            obj["UnreadBlasts"] = UnreadBlasts;
            obj["UnreadNudges"] = UnreadNudges;
            obj["TotalBadge"] = ApplicationBadge;
            return obj;
        }
    }
}
