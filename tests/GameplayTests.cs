using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Firebase;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BotGame;

// The core game: a new guest starts a SmartMatch from the main page (the first one is against a bot), lays a word
// from the rack on the board and plays it, the bot answers, the game ends and is listed on the main page; and the
// rules under them: refused moves, bonus squares, the bot's answer late in a game.
public class GameplayTests
{
    /// <summary>
    /// A new guest's first game is a SmartMatch against one of the configured bots, and the guest
    /// moves first. The board checks are read from the config's layout: 15 rows, a TW corner, a DL
    /// at (7,3) and the centre star (CN) at (7,7).
    /// </summary>
    [Fact]
    public void NewGuestStartsASmartMatchAgainstABotOnTheBoardFromConfig()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);

            Assert.Equal(GameStartMode.SmartMatch, game.GameStartMode);
            Assert.Contains(AIPlayerManager.Instance.AllBots, bot => bot.UserId == game.RemotePlayer.UserId);
            Assert.True(game.CurrentPlayer.IsLocalPlayer);
            BoardTile[][] board = BoardMechanic.Instance.boardVisualCreation.gameBoard;
            Assert.Equal(15, board.Length);
            Assert.Equal(SpecialBoardTileType.TW, board[0][0].boardType);
            Assert.Equal(SpecialBoardTileType.DL, board[7][3].boardType);
            Assert.Equal(SpecialBoardTileType.CN, board[7][7].boardType);
            Assert.Equal(7, game.LocalPlayer.Rack.Letters.Count);
            // The rack view's tiles are compared after sorting by their rackIndex, so the view's
            // child order does not matter; only the letter in each slot does.
            Assert.Equal(game.LocalPlayer.Rack.Letters, RackView().GetCurrentLetters().OrderBy(t => t.rackIndex).Select(t => t.Letter));
            // The game is saved under the bot's id as well, and that copy names the guest as
            // P1User.
            Assert.Equal(GameRun.User.UserId, SavedGame(run, game, game.RemotePlayer.UserId)["P1User"].Value);
        }
    }

    /// <summary>
    /// The bot's move is queued as soon as it is chosen, but it is played only after its think time
    /// has passed.
    /// </summary>
    [Fact]
    public void TheBotAnswersWithALegalWordAfterItsThinkTimeAndTheTurnComesBack()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            List<int> tiles = WordFromRack(game.LocalPlayer.Rack);
            // Laid left to right along row 7 from the centre square, so the first word covers the
            // star.
            for (int i = 0; i < tiles.Count; i++) run.Drop(tiles[i], 7, 7 + i);
            PlayAndWaitForSave(run, game);
            // The games' first-time prompt offers another game at once: not now
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.TutorialHelpPopup), "the offer of another game");
            run.Do(() => Popup<TutorialHelpPopup>(MenuPopups.TutorialHelpPopup).OnCancel());

            // QueuedMove is a pair: Item1 is the move's time and Item2 is the move. It is set
            // before the think time runs out.
            run.Until(() => game.QueuedMove != null, "the bot's move");
            NormalMove botMove = Assert.IsType<NormalMove>(game.QueuedMove.Item2);
            MoveSummary summary = botMove.getMoveSummary();
            Assert.True(summary.isLegalMove);
            Assert.True(DictionaryWordCheck.Instance.IsInShortList(summary.primaryWord));
            // The short sleep lets real time pass between checks so that the think time can run
            // out. The larger limit passed to Until is for the same reason.
            run.Until(() => { Thread.Sleep(5); return game.CurrentPlayer.IsLocalPlayer; }, "the bot's move after its think time", 1000);

            // Turn 1 was the guest's, turn 2 was the bot's, and the guest is now on turn 3.
            Assert.Equal(3, game.TurnNumber);
            Assert.Equal(summary.points, game.RemotePlayer.Score);
            // the bot's champ (Merlin) acts at its turn start too; its word still came after it
            JSONNode botTurn = game.DetailJSONObject["TurnLog"]["Turns"].AsArray[1]["Moves"];
            // The order matters: the champ's action ("HM") comes before the word ("N").
            Assert.Equal(new[] { "HM", "N" }, Items(botTurn).Select(move => move["Type"].Value));
            BoardTile[][] board = BoardMechanic.Instance.boardVisualCreation.gameBoard;
            // The ?. is there because a square stays empty until the bot's tiles have been laid on
            // it.
            run.Until(() => botMove.getTurns().All(l => board[l.r][l.c].letterTileRef?.Letter == l.letter), "the bot's word on the board");
            // The bot's score is shown on the right side.
            Text botScore = run.Page<InGamePage>().transform.Find("rightPlayerScoreNotSelected").GetComponent<Text>();
            run.Until(() => botScore.text == summary.points.ToString(), "the bot's score shown");
        }
    }

    /// <summary>
    /// Resigning makes the bot the winner, adds 2 XP, saves the result and moves the game to the
    /// main page's ended list.
    /// </summary>
    [Fact]
    public void AResignedGameEndsWithItsRewardAndIsListedOnTheMainPage()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            int xp = GameRun.User.XpEarnedSinceLastLevelUp;

            run.Do(() => run.Page<InGamePage>().OnOptionsButton());
            // Resign tapped twice: the confirmation already open, the second tap opens no other
            run.Do(() => { OptionsPopup options = Popup<OptionsPopup>(MenuPopups.OptionsPopup); options.OnResignButton(); options.OnResignButton(); });
            // FindObjectsOfType finds active objects only, so this proves the second tap opened no
            // second confirmation.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ConfirmationPopup>());
            run.Do(() => Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Confirm());
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.GameOverPopup), "the game over popup");

            // WinLossStatus holds the winner's user id.
            Assert.Equal(game.RemotePlayer.UserId, game.WinLossStatus);
            Assert.Equal(xp + 2, GameRun.User.XpEarnedSinceLastLevelUp);
            GameOverPopup gameOver = Popup<GameOverPopup>(MenuPopups.GameOverPopup);
            Assert.Equal("YOU'VE RESIGNED!", gameOver.transform.Find("LoseBannerText").GetComponent<Text>().text);
            Assert.Equal(game.RemotePlayer.UserId, SavedGame(run, game, GameRun.User.UserId)["WinLossStatus"].Value);

            run.Do(() => gameOver.OnMainMenu());
            run.UntilPage(MenuPages.MainPage);
            Transform ended = run.Page<MainPage>().transform.Find("endedGamesContainer");
            Assert.True(ended.gameObject.activeSelf);
            UIMainPageGames cell = Assert.Single(ended.GetComponentsInChildren<UIMainPageGames>());
            Assert.Equal(game.GameId, cell.GetGameId());
            // the game left, a pull of the list downloads the games again and rebuilds it
            run.Until(() => run.Page<MainPage>().IsTransitionInFinished, "the main page shown");
            StartTests.Pull(run, run.Page<MainPage>().GetComponentInChildren<UIGamesRefreshPull>(), 250f);
            // A rebuilt list holds new cells, so the old cell's absence shows the rebuild has
            // happened. Waiting for the Menu state as well makes sure the download has finished.
            run.Until(() => GameRun.Game.stateMachine.GetCurrentState(GameStates.Menu) != null && !ended.GetComponentsInChildren<UIMainPageGames>().Contains(cell), "the list rebuilt");
            Assert.Equal(game.GameId, Assert.Single(ended.GetComponentsInChildren<UIMainPageGames>()).GetGameId());
        }
    }

    [Fact]
    public void WrongWordsAndPlacementsAreRefusedWithTheGamesMessageAndNothingIsSaved()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            Rack rack = game.LocalPlayer.Rack;
            // The saved game is kept as text, so a refused move can be shown to leave it
            // unchanged.
            string saved = SavedGame(run, game, GameRun.User.UserId).ToString();
            List<int> word = WordFromRack(rack);
            // These are ordered pairs of rack indexes, with blanks (" ") skipped because a dropped
            // blank opens its letter popup. The first pair that spells no valid word is taken, and
            // its message is built from the same two letters.
            List<int> notWord = Orders(Enumerable.Range(0, 7).Where(i => rack.Letters[i] != " ").ToList(), 2)
                .First(pair => !DictionaryWordCheck.Instance.IsValidWord(rack.Letters[pair[0]] + rack.Letters[pair[1]]));
            var cases = new[]
            {
                (notWord, new[] { (7, 7), (7, 8) }, rack.Letters[notWord[0]] + rack.Letters[notWord[1]] + " is not a valid word!"),
                (word, word.Select((t, i) => (0, i)).ToArray(), "The first word must cover the star in the middle of the board."),
                (word.Take(2).ToList(), new[] { (7, 7), (8, 8) }, "Your letters must be in one row or one column."),
            };

            foreach ((List<int> tiles, (int, int)[] squares, string message) in cases)
            {
                for (int i = 0; i < tiles.Count; i++) run.Drop(tiles[i], squares[i].Item1, squares[i].Item2);
                run.Do(() => run.Page<InGamePage>().OnEndTurn());

                InformationPopup popup = Popup<InformationPopup>(MenuPopups.InformationPopup);
                Assert.Equal("Invalid Move", popup.transform.Find("nonHelpBg/Title").GetComponent<Text>().text);
                Assert.Equal(message, popup.transform.Find("nonHelpBg/Information").GetComponent<Text>().text);
                run.Do(() => popup.Close());
                // Undo brings the tiles back, so each case starts from a full rack.
                run.Do(() => run.Page<InGamePage>().OnUndoButton());
                Assert.False(rack.HasProposedAnything());
            }
            run.Until(() => RackView().GetCurrentLetters().Count == 7, "the tiles back on the rack");
            Assert.True(game.CurrentPlayer.IsLocalPlayer);
            Assert.Equal(0, game.LocalPlayer.Score);
            Assert.Equal(saved, SavedGame(run, game, GameRun.User.UserId).ToString());
        }
    }

    /// <summary>
    /// On a first move every letter is newly placed, so every bonus square under the word counts.
    /// </summary>
    [Fact]
    public void AWordLaidOverBonusSquaresScoresTheirMultipliersIsSavedAndTheRackRefilled()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            Rack rack = game.LocalPlayer.Rack;
            int inBag = game.LetterBag.RemainingCount;
            // The game's own move finder lists the rack's moves (as the hint power does): take one over bonus squares
            List<MoveOption> options = run.RackMoves(game);
            SpecialBoardTileType[,] bonus = game.GetBonusTiles();
            // A lowercase word contains no blank, since a blank plays as a capital. At least one
            // square must be a letter or word bonus; CN and None do not count as bonuses.
            MoveOption option = options.First(o => o.word == o.word.ToLower() && o.placedIndexes.Count < 7
                && o.range.Coordinates.Any(c => bonus[c.Item1, c.Item2] != SpecialBoardTileType.CN
                    && bonus[c.Item1, c.Item2] != SpecialBoardTileType.None));

            // The centre (CN) counts as 1 here for both letter and word. For example, letters
            // worth 3, 1, 1 with the first on a DL and the last on a DW score (6 + 2 + 1) × 2 =
            // 18, where the a gets its +1.
            int letters = 0, wordMultiplier = 1;
            for (int i = 0; i < option.word.Length; i++)
            {
                string letter = option.word.Substring(i, 1);
                SpecialBoardTileType square = bonus[option.range.Coordinates[i].Item1, option.range.Coordinates[i].Item2];
                // letter value (+1 for an a: the starter champ's passive) x 2 or 3 on DL/TL; the word x 2 or 3 on DW/TW
                letters += (GameManager.Instance.designInformation.GetLetterScore(letter) + (letter == "a" ? 1 : 0))
                    * (square == SpecialBoardTileType.DL ? 2 : square == SpecialBoardTileType.TL ? 3 : 1);
                wordMultiplier *= square == SpecialBoardTileType.DW ? 2 : square == SpecialBoardTileType.TW ? 3 : 1;
            }
            run.Lay(game, option);
            PlayAndWaitForSave(run, game);

            Assert.False(game.CurrentPlayer.IsLocalPlayer);
            Assert.Equal(letters * wordMultiplier, game.LocalPlayer.Score);
            // The move finder's points must agree with the game's own scoring.
            Assert.Equal(option.points, game.LocalPlayer.Score);
            Assert.Equal(7, rack.Letters.Count(letter => letter != null));
            // Every letter of a first word comes from the rack, so the bag shrinks by the word's
            // length.
            Assert.Equal(inBag - option.word.Length, game.LetterBag.RemainingCount);
            BoardTile[][] board = BoardMechanic.Instance.boardVisualCreation.gameBoard;
            Assert.Equal(option.word, string.Concat(option.range.Coordinates.Select(c => board[c.Item1][c.Item2].letterTileRef.Letter)));
            JSONNode move = SavedGame(run, game, game.RemotePlayer.UserId)["TurnLog"]["Turns"].AsArray[0]["Moves"].AsArray[0];
            Assert.Equal(game.LocalPlayer.Score, move["S"].AsInt);
            // The saved letters are ordered along the word's line (by column for a row), since
            // their saved order is not checked.
            Assert.Equal(option.word, string.Concat(Items(move["Data"]).OrderBy(l => l[option.range.isRow ? "c" : "r"].AsInt).Select(l => l["l"].Value)));
        }
    }

    [Fact]
    public void LateInTheGameTheBotsQueuedAnswerKeepsItsTimeOverARestartAndItsWordFromARackWithGapsScoresByTheRules()
    {
        // These three values carry the game from one run into the restarts.
        string data, gameId;
        long answerTime;
        using (GameRun run = new GameRun())
        {
            // this seed deals the bot (Max) h, t, a, e, y, o, g
            Game game = StartBotGame(run, seed: 5);
            Pass(run);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.TutorialHelpPopup), "the offer of another game");
            run.Do(() => Popup<TutorialHelpPopup>(MenuPopups.TutorialHelpPopup).OnCancel());
            // The answer must be queued in the saved copy as well, or a restart would not find it.
            run.Until(() => game.QueuedMove != null && SavedGame(run, game, GameRun.User.UserId)["QueuedMove"] != null, "the bot's answer queued and saved");
            (data, gameId, answerTime) = (run.Data, game.GameId, game.QueuedMove.Item1);
        }
        // Late in the game, as the server keeps it: the bag is empty
        CutTheBag(data, gameId, 0);
        using (GameRun run = new GameRun(data))
        {
            // The game opened again while the bot still thinks (the server's clock two minutes back): its answer keeps its time
            FirebaseApp.ClockAhead = TimeSpan.FromMinutes(-2);
            run.WelcomedBack();
            Game game = OpenGame(run, gameId);
            // Item1 is read back from the save and is not reckoned again on load.
            Assert.Equal(answerTime, game.QueuedMove.Item1);
            Assert.False(game.CurrentPlayer.IsLocalPlayer);
        }
        using (GameRun run = new GameRun(data))
        {
            run.UntilPage(MenuPages.MainPage);
            Game game = OpenGame(run, gameId);
            // Its time past, the answer ("they") is played; with the bag empty, the bot's rack keeps gaps
            run.Until(() => { Thread.Sleep(5); return game.CurrentPlayer.IsLocalPlayer && !GameRun.Game.saveStateManager.IsSumbittingMove()
                && !run.Page<InGamePage>().IsEmoteScrim; }, "the bot's answer", 1000);
            // The bot dealt h,t,a,e,y,o,g played t,h,e,y from indexes 0,1,3,4. Nothing is left to
            // draw, so a(2), o(5) and g(6) remain.
            Assert.Equal(new[] { null, null, "a", null, null, "o", "g" }, game.RemotePlayer.Rack.Letters);
            // The moves are listed now, from a, o, g, before the bot plays.
            List<MoveOption> options = run.RackMoves(game, game.RemotePlayer);

            // The player passes again; the bot's word from a, o, g scores as the game's move finder reckons it by the
            // rules; its rack emptied, the game ends
            Pass(run);
            run.Until(() => { Thread.Sleep(5); return game.IsGameOver && !GameRun.Game.saveStateManager.IsSumbittingMove(); }, "the bot's word", 1000);
            // Turns[3] is the fourth turn: pass, "they", pass, and then the bot's word. Last()
            // skips a champ action that may come before the word.
            JSONNode move = Items(SavedGame(run, game, GameRun.User.UserId)["TurnLog"]["Turns"].AsArray[3]["Moves"]).Last();
            // Sorted as (row, column, letter) so the match does not depend on saved order.
            var placed = Items(move["Data"]).Select(l => (l["r"].AsInt, l["c"].AsInt, l["l"].Value)).OrderBy(l => l);
            // Only the placed letters are compared, because the listed word also spans tiles
            // already on the board.
            MoveOption played = options.First(o => o.placedIndexes.Select(i => (o.range.Coordinates[i].Item1, o.range.Coordinates[i].Item2,
                o.word.Substring(i, 1))).OrderBy(l => l).SequenceEqual(placed));
            Assert.Equal(played.points, move["S"].AsInt);
        }
    }

    // The options popup's pass (the first of a row, asked without a confirmation)
    static void Pass(GameRun run)
    {
        run.Do(() => run.Page<InGamePage>().OnOptionsButton());
        run.Do(() => Popup<OptionsPopup>(MenuPopups.OptionsPopup).OnPassTurnButton());
    }
}
