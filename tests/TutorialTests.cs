using System.Linq;
using DeltaDNA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BotGame;
using static PowersTests;
using static StartTests;

// A champ's tutorial from its home banner: Sherlock's against Alice (host/TutorialPrefabs.cs), its scripted board, racks
// and help texts, a play the script does not allow yet, its word and power, and its end.
public class TutorialTests
{
    [Fact]
    public void TheTutorialBannerPlaysTheScriptedTurnsAndEndsBackOnTheMainPage()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            MainPage main = run.Page<MainPage>();
            // The tutorial's banner comes last, by priority
            run.Until(() => ShownBanner(main) != null && ShownBanner(main) == main.GetComponentsInChildren<LobbyBannerCell>(true).Last(), "the tutorial's banner", 1200);
            run.Do(() => ShownBanner(main).OnTap());
            run.UntilPage(MenuPages.InGamePage);
            TutorialPage page = run.Page<TutorialPage>();
            Game game = GameRun.Game.userData.currentPlayingGame;
            Assert.True(game.IsTutorialGame);
            Assert.Equal(new[] { "Sherlock", "Alice" }, new[] { game.LocalPlayer.Champ.champName, game.RemotePlayer.Name });

            // Turn 1: an empty board and the scripted rack; a word through the centre, no power yet
            Assert.Equal("cathode", string.Concat(game.LocalPlayer.Rack.Letters));
            Assert.Empty(Letters(game));
            Help(run, "Hi wordsmith! I'm Sherlock.", "Play a word through the star in the middle.");
            PlayersTurn(run, game);
            Assert.False(PowerButton(page, 1).activeSelf);
            run.Drop(5, 7, 6);
            run.Drop(4, 7, 7);
            run.Drop(2, 7, 8);
            // Read from the proposed move before ending the turn, so this holds the word's points
            // as the player's score will count them.
            int dot = game.LocalPlayer.GetProposedMove().getMoveSummary().points;
            run.Do(() => page.OnEndTurn());

            // The tutorial bot's turn, then turn 2 from the script's board (not the word played) and rack
            Help(run, "My first power doubles your next word.", "Drag it onto the board.");
            Assert.Equal(2, game.LocalPlayerTurnNumber);
            Assert.Equal(dot, game.LocalPlayer.Score);
            Assert.Equal(new[] { "7,6 c", "7,7 a", "7,8 t", "8,8 o", "9,8 e" }, Letters(game));
            Assert.Equal("c", BoardMechanic.Instance.boardVisualCreation.gameBoard[7][6].letterTileRef.Letter);
            Assert.Equal("sdonuts", string.Concat(game.LocalPlayer.Rack.Letters));
            PlayersTurn(run, game);
            Assert.True(PowerButton(page, 1).activeSelf);
            Assert.False(PowerButton(page, 2).activeSelf);

            // A word before the power is refused: its hint shows and nothing is played
            int turn = game.TurnNumber;
            run.Drop(0, 7, 9);
            run.Do(() => page.OnEndTurn());
            Help(run, "Use my first power before you play.");
            // A refused play must leave both the turn number and the score where they were.
            Assert.Equal(turn, game.TurnNumber);
            Assert.Equal(dot, game.LocalPlayer.Score);

            // The power, then the word it doubles
            UsePower(run, 0);
            Help(run, "Now play a word!");
            Assert.Equal(0, game.LocalPlayer.GetChargesRemaining(0));
            // Taken before the turn ends, so this is the undoubled value that the power later
            // doubles.
            int cats = game.LocalPlayer.GetProposedMove().getMoveSummary().points;
            run.Do(() => page.OnEndTurn());

            // Past its cutoff turn the tutorial ends: its start is in the user's saved stats, its steps were tracked, and
            // the player is back on the main page
            run.UntilPage(MenuPages.MainPage);
            // The power doubles only the second word; with dot at 12 and cats at 9, the score
            // would be 12 + 18 = 30.
            Assert.Equal(dot + 2 * cats, game.LocalPlayer.Score);
            Assert.Null(GameRun.Game.userData.currentPlayingGame);
            // The save lands after the page change, so it is polled rather than asserted.
            run.Until(() => run.SavedUser()["Stats"]["TutorialGamesPlayed"].AsInt == 1, "the user's stats saved");
            Assert.Equal(new[] { "FirstWord", "DoubleNextWord", "DoubledWord" }, Singleton<DDNA>.Instance.RecordedEvents
                .Where(e => e.Name == "enterTutorialStep").Select(e => e.parameters.AsDictionary()["stateID"]));
        }
    }

    static void PlayersTurn(GameRun run, Game game)
    {
        // Wait for the emote scrim to clear, the full rack of 7 and the TurnStarted flag, so that
        // drops never land before the player's turn has begun.
        run.Until(() => !run.Page<InGamePage>().IsEmoteScrim && RackView().GetCurrentLetters().Count == 7
            && game.DetailJSONObject["TurnStarted"].AsInt == 1, "the rack and the player's turn");
    }

    // The help popup shows each text in turn as the player taps on, then closes
    static void Help(GameRun run, params string[] texts)
    {
        foreach (string text in texts)
        {
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.TutorialHelpPopup)
                && Popup<TutorialHelpPopup>(MenuPopups.TutorialHelpPopup).transform.Find("descriptionSingle").GetComponent<Text>().text == text, "the help: " + text);
            run.Do(() => Popup<TutorialHelpPopup>(MenuPopups.TutorialHelpPopup).OnNext());
        }
        // Wait for the popup to close so the next step does not act while it covers the board.
        run.Until(() => !UIManager.Instance.IsPopupActive(MenuPopups.TutorialHelpPopup), "the help closed");
    }

    static GameObject PowerButton(InGamePage page, int power) { return page.transform.Find("mySideSelectedpower" + power).gameObject; }

    // The board's letters, "row,column letter"
    static string[] Letters(Game game)
    {
        string[,] grid = game.GetCurrentGrid();
        // Scans a 15 by 15 grid by row and then by column, so expected arrays must list cells in
        // that order; null or empty cells are skipped.
        return Enumerable.Range(0, 15).SelectMany(r => Enumerable.Range(0, 15).Where(c => !string.IsNullOrEmpty(grid[r, c]))
            .Select(c => r + "," + c + " " + grid[r, c])).ToArray();
    }
}
