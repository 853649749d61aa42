/*
 * Extension methods that copy player, match and move data onto a DeltaDNA GameEvent as named
 * parameters. The User, Game and GameSummary overloads return the event unchanged when their
 * source is null. The Game-based overloads first call the User overload, then add scores, champ,
 * outfit and opponent fields. Every value goes through AddBLParam, which skips nulls and shortens
 * long strings before calling AddParam. Opponent name and outfit are looked up through
 * GameManager.Instance.userData, so that singleton must exist before these methods run.
 */
using DeltaDNA;

public static class AnalyticsExtensions
{
    public static GameEvent AddFields(this GameEvent gameEvent, User user)
    {
        if (user == null)
        {
            return gameEvent;
        }

        gameEvent = gameEvent.AddBLParam(BLParam.myUserName, user.UserName);
        // MaxChamp can return null, for example when there are no champ levels, and then only the
        // user name is added.
        Champ maxChampLevelChamp = user.ChampLevels.MaxChamp();
        if (maxChampLevelChamp != null)
        {
            gameEvent
                .AddBLParam(BLParam.maxChampLevel, user.ChampLevels.MaxChampLevel())
                .AddBLParam(BLParam.maxChampXP, user.ChampLevels.GetChampLevel(maxChampLevelChamp).LifetimeXpEarned)
                .AddBLParam(BLParam.maxChampID, maxChampLevelChamp.ChampId);
        }
        return gameEvent;
    }
    
    public static GameEvent AddFields(this GameEvent gameEvent, Game game)
    {
        if (game == null)
        {
            return gameEvent;
        }

        // LocalPlayer is dereferenced without a check, but its User may be null; then the user
        // fields are skipped and the champLevel expression below yields null, which AddBLParam
        // drops.
        User user = game.LocalPlayer.User;
        if (user != null)
        {
            gameEvent = gameEvent.AddFields(user);
        }

        Player remotePlayer = game.RemotePlayer;
        Player localPlayer = game.LocalPlayer;
        gameEvent
            .AddBLParam(BLParam.myScore, localPlayer.Score)
            .AddBLParam(BLParam.yourScore, remotePlayer.Score)
            .AddBLParam(BLParam.champID, localPlayer.Champ.ChampId)
            .AddBLParam(BLParam.outfitId, localPlayer.Skin.SkinId)
            .AddBLParam(BLParam.champLevel, user?.ChampLevels.GetChampLevel(localPlayer.Champ).CurrentLevel)
            .AddBLParam(BLParam.theirUserID, remotePlayer.UserId)
            .AddBLParam(BLParam.theirChampId, remotePlayer.Champ.ChampId)
            .AddBLParam(BLParam.gameId, game.GameId)
            .AddBLParam(BLParam.matchType, game.GameStartMode.ToString());

        // The opponent's name and outfit are added only when userData already holds a summary for
        // their user id.
        UserSummary userSummary = GameManager.Instance.userData.GetUserSummary(remotePlayer.UserId);
        if (userSummary != null)
        {
            gameEvent.AddBLParam(BLParam.theirUsername, userSummary.UserName);
            gameEvent.AddBLParam(BLParam.theirOutfitID, userSummary.GetSkin(remotePlayer.Champ.ChampId).SkinId);
        }
        return gameEvent;
    }

    /// <summary>
    /// Works like the Game overload but reads its values from a GameSummary, so the same parameter
    /// names are filled.
    /// </summary>
    public static GameEvent AddFields(this GameEvent gameEvent, GameSummary gameSummary)
    {
        if (gameSummary == null)
        {
            return gameEvent;
        }

        User user = gameSummary.LocalPlayer.User;
        if (user != null)
        {
            gameEvent = gameEvent.AddFields(user);
        }

        PlayerSummary remotePlayer = gameSummary.RemotePlayer;
        PlayerSummary localPlayer = gameSummary.LocalPlayer;
        gameEvent
            .AddBLParam(BLParam.myScore, localPlayer.Score)
            .AddBLParam(BLParam.yourScore, remotePlayer.Score)
            .AddBLParam(BLParam.champID, localPlayer.Champ.ChampId)
            .AddBLParam(BLParam.outfitId, localPlayer.Skin.SkinId)
            .AddBLParam(BLParam.gameId, gameSummary.GameId)
            .AddBLParam(BLParam.matchType, gameSummary.GameStartMode.ToString())
            .AddBLParam(BLParam.champLevel, user?.ChampLevels.GetChampLevel(localPlayer.Champ).CurrentLevel)
            .AddBLParam(BLParam.theirUserID, remotePlayer.UserId)
            .AddBLParam(BLParam.theirChampId, remotePlayer.Champ.ChampId);

        UserSummary userSummary = GameManager.Instance.userData.GetUserSummary(remotePlayer.UserId);
        if (userSummary != null)
        {
            gameEvent.AddBLParam(BLParam.theirUsername, userSummary.UserName);
            gameEvent.AddBLParam(BLParam.theirOutfitID, userSummary.GetSkin(remotePlayer.Champ.ChampId).SkinId);
        }
        return gameEvent;
    }

    public static GameEvent AddFields(this GameEvent gameEvent, MoveSummary summ)
    {
        // Builds a comma-separated list of every word except the first one equal to primaryWord.
        // For words CAT, AT, CAT with primaryWord CAT: the first CAT is skipped, AT gives "AT",
        // and the second CAT gives "AT,CAT".
        var wordSummaries = summ.words;
        string crossWords = string.Empty;
        bool removedFirstWord = false;
        foreach(var ws in wordSummaries)
        {
            if (!removedFirstWord && ws.word == summ.primaryWord)
            {
                removedFirstWord = true;
                continue;
            }
            // A comma is added only once crossWords is non-empty, so the list never starts with a
            // separator.
            crossWords = (string.IsNullOrEmpty(crossWords) ? string.Empty : crossWords + ",") + ws.word;
        }

        gameEvent
            .AddBLParam(BLParam.points, summ.points)
            .AddBLParam(BLParam.primaryWord, summ.primaryWord)
            .AddBLParam(BLParam.crossWords, crossWords);
        return gameEvent;
    }
    
    public static GameEvent AddGameFields(this GameEvent gameEvent, Game game)
    {
        if (game == null)
        {
            return gameEvent;
        }

        User user = game.LocalPlayer.User;
        if (user != null)
        {
            gameEvent = gameEvent.AddFields(user);
        }
        
        Champ localChamp = game.LocalPlayer.Champ;
        Skin localSkin   = game.LocalPlayer.Skin;
        // Without a champ or a skin, only the user fields are added and the game fields are left
        // out.
        if (localSkin == null || localChamp == null)
        {
            return gameEvent;
        }

        gameEvent
            .AddBLParam(BLParam.outfitId, localSkin.SkinId)
            .AddBLParam(BLParam.champID,  localChamp.ChampId)
            .AddBLParam(BLParam.champLevel, user?.ChampLevels.GetChampLevel(localChamp).CurrentLevel)
            .AddBLParam(BLParam.champXp, user?.ChampLevels.GetChampLevel(localChamp).LifetimeXpEarned)
            .AddBLParam(BLParam.gameId, game.GameId)
            .AddBLParam(BLParam.matchType, game.GameStartMode.ToString());
        return gameEvent;
    }
    
    /// <summary>
    /// Every parameter passes through here; it returns whatever AddParam returns, or the event
    /// unchanged when the value is skipped.
    /// </summary>
    public static GameEvent AddBLParam(this GameEvent gameEvent, BLParam param, System.Object value)
    {
        // Null values are left out, so the event carries no key for them at all.
        if(value == null)
        {
            return gameEvent;
        }
        
        if(value as string != null)
        {
            var valueStr = value as string;
            // Strings longer than 500 characters are cut to their first 500. For example, a
            // 620-character string is sent as 500 characters. Values that are not strings pass
            // through unchanged.
            if(valueStr.Length > 500)
            {
                value = valueStr.Substring(0, 500);
            }
        }
        
        // The parameter key is the BLParam member's name as returned by ToString.
        return gameEvent.AddParam(param.ToString(), value);

    }
}
