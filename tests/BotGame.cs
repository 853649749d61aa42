using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;

// The way to a game against a bot and the player's moves in it, shared by the tests of the game and of the powers.
public static class BotGame
{
    // A new guest's way to a game against a bot: the sign-up, the first-time slides and the story mode's intro (a new
    // player's first stop), back to the main page, SmartMatch (the first one is against a bot), Play in the lobby with
    // the starter champ or the champ picked there; then the board opens, the rack's tiles fly in and the player's turn starts. The bag's shuffle
    // and the bot's pick use Unity's Random: a fixed seed gives the same racks and bot (Max) on every run; the tests
    // still read the letters from the rack.
    public static Game StartBotGame(GameRun run, string champId = null, int seed = 13)
    {
        // Reseeds over GameRun's seed of 0, so the racks and the bot depend on this seed alone.
        Random.InitState(seed);
        run.SignUpAsGuest();
        // a champ outside the free rotation is the guest's own
        if (champId != null && GameRun.User.GetOwnedStatus(ChampManager.Instance.ChampForId(champId)) == OwnedStatus.UnOwned)
            run.Do(() => GameRun.User.AddItemGroup(new ItemGroup(new Dictionary<string, int> { { champId, 1 } }), 1));
        Game game = run.StartSmartMatch(champId);
        // All three must hold: the emote scrim is gone, seven tiles have flown into the rack, and
        // the saved detail marks the turn as started.
        run.Until(() => !run.Page<InGamePage>().IsEmoteScrim && RackView().GetCurrentLetters().Count == 7
            && game.DetailJSONObject["TurnStarted"].AsInt == 1, "the board, the rack and the player's turn");
        return game;
    }

    // The play button, then the frames until the move is applied and saved
    public static void PlayAndWaitForSave(GameRun run, Game game)
    {
        // Read before the play: once the move is saved, the log holds as many turns as this
        // number.
        int turn = game.TurnNumber;
        run.Do(() => run.Page<InGamePage>().OnEndTurn());
        run.Until(() => SavedGame(run, game, GameRun.User.UserId)["TurnLog"]["Turns"].AsArray.Count == turn, "the move saved");
    }

    // The rack indexes of the shortest dictionary word the rack's letters make (blanks aside), trying their orders
    public static List<int> WordFromRack(Rack rack)
    {
        // Blank tiles are " " and are left out; the rack is taken to hold seven slots.
        List<int> tiles = Enumerable.Range(0, 7).Where(i => rack.Letters[i] != " ").ToList();
        // Lengths 2 to 7, shortest first. Lengths beyond the tile count yield no orders. First
        // throws when no word is found, which fails the test.
        return Enumerable.Range(2, 6).SelectMany(length => Orders(tiles, length))
            .First(order => DictionaryWordCheck.Instance.IsValidWord(string.Concat(order.Select(i => rack.Letters[i]))));
    }

    /// <summary>
    /// Every ordered pick of length distinct items without repeats. For example, items [0,1,2] at
    /// length 2 give six lists: [0,1], [0,2], [1,0], [1,2], [2,0] and [2,1]. Length 0 gives one
    /// empty list. The items must be distinct, because a pick is removed by value.
    /// </summary>
    public static IEnumerable<List<int>> Orders(List<int> items, int length)
    {
        if (length == 0) return new[] { new List<int>() };
        return items.SelectMany(first => Orders(items.Where(i => i != first).ToList(), length - 1)
            .Select(rest => rest.Prepend(first).ToList()));
    }

    public static IEnumerable<JSONNode> Items(JSONNode array)
    {
        return Enumerable.Range(0, array.AsArray.Count).Select(i => array.AsArray[i]);
    }

    // Taps the game's cell on the main page (a new challenge is accepted and started from the lobby first)
    public static Game OpenGame(GameRun run, string gameId)
    {
        // A game's cell may appear a few frames after the main page does.
        run.Until(() => run.Page<MainPage>().GetComponentsInChildren<UIMainPageGames>().Any(cell => cell.GetGameId() == gameId), "the game's cell");
        run.Do(() => run.Page<MainPage>().GetComponentsInChildren<UIMainPageGames>().First(cell => cell.GetGameId() == gameId).OnTap());
        // A challenge not yet accepted opens the accept popup instead of the game page.
        run.Until(() => UIManager.Instance.ActivePageType == MenuPages.InGamePage || UIManager.Instance.IsPopupActive(MenuPopups.AcceptRejectGamePopup), "the game");
        if (UIManager.Instance.IsPopupActive(MenuPopups.AcceptRejectGamePopup))
        {
            run.Do(() => Popup<AcceptRejectGamePopup>(MenuPopups.AcceptRejectGamePopup).OnAccept());
            run.UntilPage(MenuPages.LobbyPage);
            run.Do(() => run.Page<LobbyPage>().OnStart());
            run.UntilPage(MenuPages.InGamePage);
        }
        // The game the manager now plays, taken as the game with that id.
        return GameRun.Game.userData.currentPlayingGame;
    }

    // Late in a game, as the server keeps it: only the bag's first tiles are left in it
    public static void CutTheBag(string data, string gameId, int tiles)
    {
        string file = Path.Combine(data, "firebase-database.json");
        JSONNode database = JSON.Parse(File.ReadAllText(file));
        // Every player's copy of the game is cut, so both sides see the same bag. Substring throws
        // if tiles exceeds what is left in the bag.
        foreach (JSONNode games in SocialTests.Children(database["local"]["UserGameStates"]))
            if (games["GameDetail"][gameId] != null) games["GameDetail"][gameId]["LetterBag"]["q"] = games["GameDetail"][gameId]["LetterBag"]["q"].Value.Substring(0, tiles);
        // The program must read the file after this for the cut to count.
        File.WriteAllText(file, database.ToString());
    }

    public static BoardRack RackView() { return BoardMechanic.Instance.boardVisualCreation.BoardRack; }

    public static T Popup<T>(MenuPopups popup) where T : Component { return UIManager.Instance.GetActivePopup(popup).GetComponent<T>(); }

    // The game as the backend stand-in keeps it for a player
    public static JSONNode SavedGame(GameRun run, Game game, string userId)
    {
        JSONNode database = JSON.Parse(File.ReadAllText(Path.Combine(run.Data, "firebase-database.json")));
        // Kept per player under their user id, then by game id.
        return database["local"]["UserGameStates"][userId]["GameDetail"][game.GameId];
    }
}
