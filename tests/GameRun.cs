using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One start of the program as the host runs it (its main scene, then frames), on a data folder of its own. Every
// exception the engine logs is kept: a job that throws fails its test.
public sealed class GameRun : IDisposable
{
    public readonly string Data;
    public readonly List<string> Exceptions = new List<string>();

    public GameRun(string data = null)
    {
        // A fresh folder is a first start; passing an earlier run's folder starts a returning
        // player.
        Data = data ?? Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        // Set before the scene is built, so the game reads and writes its files here.
        Application.persistentDataPath = Data;
        // Drops the objects of the run before, before this run's handler and scene are set up.
        Engine.Clear();
        // Only exceptions are kept. Other log types are ignored.
        Engine.LogHandler = (type, message) => { if (type == "Exception") Exceptions.Add(message); };
        // Unity's Random (the bag's shuffle, the AI's and the bot's picks, the missions) starts from the same seed at
        // each start, whatever the tests before it drew
        UnityEngine.Random.InitState(0);
        // Built last, so exceptions thrown during boot are already caught and the seed already
        // applies.
        MainScene.Build();
    }

    /// <summary>A player's first start (the guest sign-up, the first-time slides, the story mode's intro): their data
    /// folder.</summary>
    public static string NewPlayer()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // The run is disposed, but its folder stays for a later GameRun(data).
            return run.Data;
        }
    }

    public static GameManager Game { get { return GameManager.Instance; } }
    public static User User { get { return GameManager.Instance.userData.User; } }

    /// <summary>Runs frames until the condition holds; fails on a logged exception or when it never holds.</summary>
    public void Until(Func<bool> condition, string what, int frames = 900)
    {
        // Stops early on an exception, so the failure reports the exception rather than a timeout.
        // That is also why exceptions are asserted before reached.
        bool reached = Engine.RunUntil(() => Exceptions.Count > 0 || condition(), frames);
        Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));
        Assert.True(reached, "never reached: " + what);
    }

    public void UntilPage(MenuPages page) { Until(() => UIManager.Instance.ActivePageType == page, "page " + page); }

    /// <summary>
    /// Throws InvalidCastException when the active page is of another type.
    /// </summary>
    public T Page<T>() where T : MenuPage { return (T)UIManager.Instance.GetActivePage(); }

    /// <summary>Acts as the player: runs the handler on the loop, then its continuations; fails on an exception.</summary>
    public void Do(Action action)
    {
        Engine.Do(action);
        Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));
    }

    public T Popup<T>(MenuPopups popup) where T : Component { return UIManager.Instance.GetActivePopup(popup).GetComponent<T>(); }

    /// <summary>A first start's login page: the player types a name and plays as a guest; the main page opens.</summary>
    public void PlayAsGuest(string name = "Wordsmith")
    {
        UntilPage(MenuPages.InitialLoginPage);
        InitialLoginPage login = Page<InitialLoginPage>();
        Do(() =>
        {
            login.GetComponentInChildren<InputField>().text = name;
            login.OnUserNameInputChanged();
            login.OnPlayAsGuest();
        });
        UntilPage(MenuPages.MainPage);
    }

    /// <summary>A first start as a new player: signs up as a guest, is given the starter champ, taps through the
    /// first-time slides and tip and starts the story mode as they ask, then goes back to the main page.</summary>
    public void SignUpAsGuest(string name = "Wordsmith")
    {
        PlayAsGuest(name);
        Until(() => UIManager.Instance.IsPopupActive(MenuPopups.FtuePopup), "the first-time slides");
        Do(() => Popup<FtueSlidePopup>(MenuPopups.FtuePopup).OnTap());
        Until(() => UIManager.Instance.IsPopupActive(MenuPopups.TutorialHelpWithChampPopup), "the story mode tip");
        Do(() => Popup<TutorialHelpPopup>(MenuPopups.TutorialHelpWithChampPopup).OnNext());
        Until(() => UIManager.Instance.IsPopupActive(MenuPopups.CampaignIntroPopup), "the story mode intro");
        Do(() => Popup<CampaignIntroPopup>(MenuPopups.CampaignIntroPopup).OnPlayTapped());
        UntilPage(MenuPages.CampaignPage);
        Do(() => Page<CampaignPage>().OnBackButton());
        UntilPage(MenuPages.MainPage);
    }

    /// <summary>A returning player's start: the main page, where the missions (open once the starter champ has a
    /// level) welcome them with the day's missions; the welcome is closed.</summary>
    public GameRun WelcomedBack()
    {
        UntilPage(MenuPages.MainPage);
        Until(() => UIManager.Instance.IsPopupActive(MenuPopups.InformationPopup), "the missions' welcome");
        Do(() => Popup<InformationPopup>(MenuPopups.InformationPopup).Close());
        return this;
    }

    /// <summary>From the main page, a new SmartMatch (a new player's first is against a bot): its lobby, where the
    /// player may pick a champ (the starter champ otherwise), then the game page; gives the game.</summary>
    public Game StartSmartMatch(string champId = null)
    {
        MainPage main = Page<MainPage>();
        Do(() => main.OnCreateGameButton());
        Do(() => main.OnMatchmaking());
        UntilPage(MenuPages.LobbyPage);
        if (champId != null)
            Do(() => Page<LobbyPage>().GetComponentsInChildren<UIChamp>().Single(cell => cell.champRef.ChampId == champId).OnTap());
        Do(() => Page<LobbyPage>().OnStart());
        UntilPage(MenuPages.InGamePage);
        return GameManager.Instance.userData.currentPlayingGame;
    }

    /// <summary>On the player's turn, lays the first three-letter word of the dictionary that the rack makes through
    /// the centre and plays it; runs until it is played.</summary>
    public void PlayAWord(Game game)
    {
        Until(() => !Page<InGamePage>().IsEmoteScrim && game.DetailJSONObject["TurnStarted"].AsInt == 1, "the player's turn");
        List<string> rack = game.LocalPlayer.Rack.Letters.ToList();
        // The word may use each letter only as many times as the rack holds it. For example, "EEL"
        // needs two "E" tiles. First throws when no word fits.
        string word = File.ReadAllLines(Path.Combine(Resources.Folder, "Prefixes-3.txt")).First(w => w.Length == 3
            && w.GroupBy(c => c).All(g => rack.Count(l => l == g.Key.ToString()) >= g.Count()));
        Do(() =>
        {
            for (int i = 0; i < word.Length; i++)
            {
                // Slots already used were nulled, so a repeated letter takes the next tile. The
                // list keeps its length, so indexes stay rack indexes.
                int index = rack.IndexOf(word[i].ToString());
                rack[index] = null;
                // Row 7, columns 6 to 8, so the middle letter sits on the centre square (7,7).
                BoardMechanic.Instance.boardController.MoveLetterToBoard(word[i].ToString(), index, 7, 6 + i);
            }
            Page<InGamePage>().OnEndTurn();
        });
        // A positive score is taken as the sign that the word was scored. A move still submitting
        // is not yet done.
        Until(() => !Game.saveStateManager.IsSumbittingMove() && game.LocalPlayer.Score > 0, "the word played");
    }

    /// <summary>Drags a rack tile onto a square as a finger does: the tile, pressed, follows the finger over the square
    /// and is let go there.</summary>
    public void Drop(int rackIndex, int row, int column)
    {
        BoardVisualCreation board = BoardMechanic.Instance.boardVisualCreation;
        Do(() =>
        {
            UIRackTile tile = board.BoardRack.GetRackTileForRackIndex(rackIndex);
            // No pointer event data is passed; the tile's handlers must accept null.
            tile.OnPointerDown(null);
            // The square's world position as the board camera sees it on screen, where the finger
            // would be.
            tile.transform.position = board.BoardCamera.boardCam.WorldToScreenPoint(board.gameBoard[row][column].transform.position);
            tile.OnPointerUp(null);
        });
    }

    /// <summary>The moves the local player's rack (or another player's) makes on the board, as the game's own move
    /// finder lists them (as the hint power does).</summary>
    public List<MoveOption> RackMoves(Game game, Player player = null)
    {
        player = player ?? game.LocalPlayer;
        List<MoveOption> options = null;
        // The finder reports through the callback; options stays null until it has.
        Do(() => WordFinder.Instance.StartCoroutine(WordFinder.FindAllMoveOptions(player.Champ, game.GetCurrentGrid(),
            game.GetBonusTiles(), game.GetScoreGrid(player.Champ), player.Rack.AvailableLetters, found => options = found)));
        Until(() => options != null, "the rack's moves");
        return options;
    }

    /// <summary>Lays a move of the move finder on the board: each letter it places, from a rack tile holding it.</summary>
    public void Lay(Game game, MoveOption move)
    {
        List<string> rack = game.LocalPlayer.Rack.Letters.ToList();
        // placedIndexes are positions in the word. Letters already on the board are skipped, since
        // they take no tile.
        foreach (int i in move.placedIndexes)
        {
            int tile = rack.IndexOf(move.word.Substring(i, 1));
            // Nulled so that a letter placed twice uses two different tiles.
            rack[tile] = null;
            Drop(tile, move.range.Coordinates[i].Item1, move.range.Coordinates[i].Item2);
        }
    }

    /// <summary>The user's details as the backend stand-in has saved them.</summary>
    public JSONNode SavedUser()
    {
        JSONNode database = JSON.Parse(File.ReadAllText(Path.Combine(Data, "firebase-database.json")));
        return database["local"]["UserStates"]["UserDetail"][User.UserId];
    }

    public void Dispose() { Engine.Clear(); }

    /// <summary>Starts the host program itself on this data folder and returns what it printed.</summary>
    public static string RunHost(string data, int frames)
    {
        // Host.dll is looked for next to the tests. The data path is quoted so that a folder with
        // spaces stays one argument.
        var start = new ProcessStartInfo("dotnet", "Host.dll " + frames + " --data \"" + data + "\"")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
        };
        using (Process host = Process.Start(start))
        {
            // All output is read before WaitForExit, so that a full output pipe cannot block the
            // host while this side waits.
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return output;
        }
    }
}
