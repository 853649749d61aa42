/*
 * Drives the game screen through GameRun sessions and checks the game model, the board and rack
 * views, the popups, and the JSON in the emulated database file in the run's data folder. Each UI
 * action runs inside run.Do, and each wait polls a condition through run.Until with a description.
 * Tests with two accounts take the data folder from AliceChallengesBob and open one
 * disposed-then-reopened session per player through SignIn. Between sessions, some tests edit the
 * database file directly to set up server-side state the UI alone cannot reach. UntilPlayable
 * gates every in-game action on a game that was opened rather than started fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BotGame;
using static SocialTests;

// The game screen's other actions, from a new guest's game against a bot: recall and shuffle, the blank tile's letter
// choice, swap and pass through the options popup, emotes and their replay, the game over popup with its rewards, champ
// level-up and rematch, a rejected challenge, the player's level-up, and the big-word celebration.
public class IngameTests
{
    [Fact]
    public void RecallPutsTheLaidTilesBackOnTheRackAndShuffleReordersIt()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            Rack rack = game.LocalPlayer.Rack;
            // The letters are copied before anything moves, so the check after the shuffle can
            // compare the same list in the same order.
            List<string> letters = rack.Letters.ToList();
            // Rack tile 0 goes to board square [7][7]; the board checks below read those same
            // indexes back.
            run.Drop(0, 7, 7);
            run.Drop(1, 7, 8);
            Assert.True(rack.HasProposedAnything());

            // The undo button recalls the laid tiles while any are proposed. The second press
            // below, on a full rack, shuffles instead.
            run.Do(() => run.Page<InGamePage>().OnUndoButton());
            BoardTile[][] board = BoardMechanic.Instance.boardVisualCreation.gameBoard;
            // The model is checked only after the rack view shows all seven tiles again.
            run.Until(() => RackView().GetCurrentLetters().Count == 7, "the tiles back on the rack");
            Assert.False(rack.HasProposedAnything());
            Assert.Null(board[7][7].letterTileRef);
            Assert.Null(board[7][8].letterTileRef);

            // DisplayRackPosition maps each rack index to a display slot. The mapping is
            // snapshotted before the second press.
            int[] before = Enumerable.Range(0, 7).Select(i => rack.DisplayRackPosition[i]).ToArray();
            run.Do(() => run.Page<InGamePage>().OnUndoButton());
            int[] after = Enumerable.Range(0, 7).Select(i => rack.DisplayRackPosition[i]).ToArray();
            Assert.NotEqual(before, after);
            // Sorting the new mapping must give exactly 0 through 6, so no slot was duplicated or
            // lost by the shuffle.
            Assert.Equal(Enumerable.Range(0, 7), after.OrderBy(p => p));
            // A shuffle only reorders display slots; the letters list itself keeps its order.
            Assert.Equal(letters, rack.Letters);
            List<RackPosition> slots = RackView().GetRackPositions();
            // Tile i must end up at the position of slot after[i]. This is polled because the
            // views reach their places only after the model changes.
            run.Until(() => Enumerable.Range(0, 7).All(i => RackView().GetRackTileForRackIndex(i).transform.position == slots[after[i]].position),
                "the tiles in their new places");
        }
    }

    [Fact]
    public void ADroppedBlankAsksForItsLetterAndPlaysAsItScoringNothing()
    {
        using (GameRun run = new GameRun())
        {
            // this seed deals c, s, g, e, a blank, d, i: the blank makes "dogs"
            Game game = StartBotGame(run, seed: 7);
            Rack rack = game.LocalPlayer.Rack;
            // A blank is held in the letters list as a space.
            Assert.Equal(" ", rack.Letters[4]);
            // The d (rack index 5) goes first, then the blank beside it; dropping the blank is
            // what raises the letter popup.
            run.Drop(5, 7, 7);
            run.Drop(4, 7, 8);
            Assert.True(UIManager.Instance.IsPopupActive(MenuPopups.BlankLettersPopup));
            UILetter[] letters = Popup<BlankLettersPopup>(MenuPopups.BlankLettersPopup).GetComponentsInChildren<UILetter>();
            // The popup offers one button per letter, 26 in all.
            Assert.Equal(26, letters.Length);
            // The button is picked by its shown text. Pressing it closes the popup and writes the
            // uppercase letter both into the rack slot and onto the board tile.
            run.Do(() => letters.Single(l => l.tileLetter.text == "O").OnLetterPressed());
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.BlankLettersPopup));
            Assert.Equal("O", rack.Letters[4]);
            Assert.Equal("O", BoardMechanic.Instance.boardVisualCreation.gameBoard[7][8].letterTileRef.Letter);
            // Rack indexes 2 and 1 hold g and s in this deal, which finishes d, O, g, s along row
            // 7 from column 7 to 10.
            run.Drop(2, 7, 9);
            run.Drop(1, 7, 10);
            MoveSummary summary = game.LocalPlayer.GetProposedMove().getMoveSummary();
            Assert.True(summary.isLegalMove);
            // The blank's chosen letter stays uppercase in the word, which is how "dOgs" tells it
            // apart.
            Assert.Equal("dOgs", summary.primaryWord);
            PlayAndWaitForSave(run, game);

            DesignInformation design = GameManager.Instance.designInformation;
            // The expected score sums only the three real letters, so the blank's O must add
            // nothing.
            Assert.Equal(design.GetLetterScore("d") + design.GetLetterScore("g") + design.GetLetterScore("s"), game.LocalPlayer.Score);
            // This is the first move of the first turn in the local player's saved turn log.
            JSONNode move = SavedGame(run, game, GameRun.User.UserId)["TurnLog"]["Turns"].AsArray[0]["Moves"].AsArray[0];
            // Ordering the saved letters by their numeric "c" field and joining their "l" values
            // must rebuild "dOgs", with the blank saved as its chosen uppercase letter.
            Assert.Equal("dOgs", string.Concat(Items(move["Data"]).OrderBy(l => l["c"].AsInt).Select(l => l["l"].Value)));
        }
    }

    [Fact]
    public void PassesEndTheGameAtTheConfiguredCountWithRewardsALevelUpAndARematch()
    {
        // The challenger has already played a word, so the challenged player is the one to move
        // first here.
        string gameId = AliceChallengesBob(out string data, out string bobId);
        // Bob, Alice, Bob, Alice pass through the options popup: the third and fourth ask first (PassesToEndGame: 4)
        for (int pass = 0; pass < 4; pass++)
        {
            // Each pass is its own session, signed in as whoever is to move: even indexes are Bob,
            // odd are Alice.
            using (GameRun run = SignIn(data, pass % 2 == 0 ? "bob@example.com" : "alice@example.com"))
            {
                Game game = OpenGame(run, gameId);
                UntilPlayable(run);
                DesignInformation design = GameRun.Game.designInformation;
                run.Do(() => run.Page<InGamePage>().OnOptionsButton());
                run.Do(() => Popup<OptionsPopup>(MenuPopups.OptionsPopup).OnPassTurnButton());
                // The confirmation is required only from pass index 2 on. Index 2 shows the
                // next-to-last texts, and index 3 shows the last ones.
                Assert.Equal(pass >= 2, UIManager.Instance.IsPopupActive(MenuPopups.ConfirmationPopup));
                if (pass >= 2)
                {
                    ConfirmationPopup confirm = Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup);
                    Assert.Equal(pass == 2 ? design.NextToLastPassTitle : design.LastPassTitle, confirm.transform.Find("title").GetComponent<Text>().text);
                    Assert.Equal(pass == 2 ? design.NextToLastPassMessage : design.LastPassMessage, confirm.transform.Find("info").GetComponent<Text>().text);
                    run.Do(() => confirm.Confirm());
                }
                // After this pass the consecutive count is pass + 1. At index 3 it reaches 4,
                // which ends the game.
                run.Until(() => game.GetConsecutivePassMoves() == pass + 1 && !GameRun.Game.saveStateManager.IsSumbittingMove(), "the pass saved");
                Assert.Equal(pass == 3, game.IsGameOver);
                // Only the final pass's session checks the end state; the earlier ones dispose,
                // and the next player signs in.
                if (pass < 3) continue;

                // Alice ends it. Each rack's letters come off its player's score: her word beats Bob's nothing
                Assert.Equal(game.LocalPlayer.BestWordScore - game.LocalPlayer.Rack.GetPointsToSubtract, game.LocalPlayer.Score);
                // Bob played nothing, so his score is just the negative of his rack's points.
                Assert.Equal(-game.RemotePlayer.Rack.GetPointsToSubtract, game.RemotePlayer.Score);
                // Here WinLossStatus holds the winner's user id, whereas a rejected game holds the
                // string "Rejected".
                Assert.Equal(game.LocalPlayer.UserId, game.WinLossStatus);
                run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.GameOverPopup), "the game over popup");
                GameOverPopup gameOver = Popup<GameOverPopup>(MenuPopups.GameOverPopup);
                Assert.True(gameOver.transform.Find("WinBanner").gameObject.activeSelf);
                Assert.False(gameOver.transform.Find("LoseBanner").gameObject.activeSelf);
                Assert.Equal(game.LocalPlayer.Score.ToString(), gameOver.transform.Find("leftPlayerScore").GetComponent<Text>().text);
                // CompleteGame's reward (20 coins, 10 XP, 40 champ XP) given, saved and flying in; with her word's 10
                // champ XP her champ reaches level 2
                Assert.Equal(20, GameRun.User.QuantityForItemId(Item.SoftCurrency));
                Assert.True(UIManager.Instance.DooberLayer.HasDoobersOfType(Item.SoftCurrency));
                run.Until(() => run.SavedUser()["Inventory"]["Items"][Item.SoftCurrency]["Earned"].AsInt == 20, "the coins saved");
                Assert.True(UIManager.Instance.IsPopupActive(MenuPopups.ChampLevelUpPopup));
                // Gems are read while the level-up popup is still open. The 5 gems asserted below
                // arrive between this read and the close.
                int gems = GameRun.User.QuantityForItemId(Item.HardCurrency);
                string champId = game.LocalPlayer.Champ.ChampId;
                // the teaser is the next level's reward: level 3 gives none
                Assert.Equal("Congratulations!", Popup<ChampLevelUpPopup>(MenuPopups.ChampLevelUpPopup).ChampMessage.text);
                run.Do(() => Popup<ChampLevelUpPopup>(MenuPopups.ChampLevelUpPopup).Close());
                // Her champ has 40 game XP plus 10 word XP, 50 in all, and reaches level 2. Bob's
                // 40 stays at level 1, so the level-2 need lies between 41 and 50.
                Assert.Equal(2, GameRun.User.ChampLevels.GetChampLevel(game.LocalPlayer.Champ).CurrentLevel);
                Assert.Equal(gems + 5, GameRun.User.QuantityForItemId(Item.HardCurrency));
                run.Until(() => run.SavedUser()["ChampLevels"]["Champs"][champId]["Level"].AsInt == 2, "the level saved");

                // A rematch: the lobby against Bob, then a new game with him
                run.Do(() => gameOver.OnRematchMenu());
                run.UntilPage(MenuPages.LobbyPage);
                run.Do(() => run.Page<LobbyPage>().OnStart());
                run.UntilPage(MenuPages.InGamePage);
                Game rematch = GameRun.Game.userData.currentPlayingGame;
                Assert.NotEqual(gameId, rematch.GameId);
                Assert.Equal(bobId, rematch.RemotePlayer.UserId);
                Assert.Equal(GameStartMode.Rematch, rematch.GameStartMode);
            }
        }
        // Bob lost, with the same reward: his champ's 40 XP reach no level
        using (GameRun run = SignIn(data, "bob@example.com"))
        {
            Game game = OpenGame(run, gameId);
            // Bob's game ended while he was away, so opening it raises the game over popup.
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.GameOverPopup), "Bob's game over popup");
            GameOverPopup gameOver = Popup<GameOverPopup>(MenuPopups.GameOverPopup);
            Assert.True(gameOver.transform.Find("LoseBanner").gameObject.activeSelf);
            Assert.False(gameOver.transform.Find("WinBanner").gameObject.activeSelf);
            Assert.Equal(20, GameRun.User.QuantityForItemId(Item.SoftCurrency));
            LevellingStatus champ = GameRun.User.ChampLevels.GetChampLevel(game.LocalPlayer.Champ);
            // The pair means his champ is still level 1, with all 40 XP earned since its last
            // level-up.
            Assert.Equal((1, 40), (champ.CurrentLevel, champ.XpEarnedSinceLastLevelUp));
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.ChampLevelUpPopup));
        }
    }

    [Fact]
    public void SwapThroughTheOptionsBagTradesTheChosenTilesWithTheBagAndEndsTheTurn()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            Rack rack = game.LocalPlayer.Rack;
            List<string> before = rack.Letters.ToList();
            // LetterQueue is the bag's contents as a string, snapshotted to check the exchange
            // below.
            string bag = game.LetterBag.LetterQueue;

            run.Do(() => run.Page<InGamePage>().OnOptionsButton());
            run.Do(() => Popup<OptionsPopup>(MenuPopups.OptionsPopup).OnBagButton());
            SwapPopup swap = Popup<SwapPopup>(MenuPopups.SwapTilesPopup);
            SwapUITile[] tiles = swap.GetComponentsInChildren<SwapUITile>();
            Assert.Equal(7, tiles.Length);
            // Rack tiles 0 and 2 are selected by invoking their buttons' click handlers.
            run.Do(() => { tiles[0].GetComponent<Button>().onClick.Invoke(); tiles[2].GetComponent<Button>().onClick.Invoke(); });
            run.Do(() => swap.OnSwap());
            // The swap is the game's first saved turn.
            run.Until(() => SavedGame(run, game, GameRun.User.UserId)["TurnLog"]["Turns"].AsArray.Count == 1, "the swap saved");

            // The turn passes to the bot.
            Assert.False(game.CurrentPlayer.IsLocalPlayer);
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.SwapTilesPopup));
            // Every letter except those at indexes 0 and 2 keeps its place.
            Assert.Equal(before.Where((l, i) => i != 0 && i != 2), rack.Letters.Where((l, i) => i != 0 && i != 2));
            // The bag's size is unchanged: two tiles went in and two came out.
            Assert.Equal(bag.Length, game.LetterBag.RemainingCount);
            // the two tiles went back into the bag, two of the bag's came out
            Assert.Equal(string.Concat((bag + before[0] + before[2]).OrderBy(c => c)),
                string.Concat((game.LetterBag.LetterQueue + rack.Letters[0] + rack.Letters[2]).OrderBy(c => c)));
            JSONNode move = SavedGame(run, game, GameRun.User.UserId)["TurnLog"]["Turns"].AsArray[0]["Moves"].AsArray[0];
            // "ST" is the move type the swap is saved under.
            Assert.Equal("ST", move["Type"].Value);
            // The saved letters are the two returned tiles, in rack order.
            Assert.Equal(new[] { before[0], before[2] }, Items(move["Data"]["Letters"]).Select(l => l.Value));
        }
    }

    [Fact]
    public void ASwapIsRefusedWhenTheBagHoldsFewerThanSevenTiles()
    {
        string data, gameId;
        // The first session only creates a guest and a bot game; the data folder outlives it.
        using (GameRun run = new GameRun())
        {
            gameId = StartBotGame(run).GameId;
            data = run.Data;
        }
        // Late in the game (as the server keeps it) six tiles are left in the bag
        CutTheBag(data, gameId, 6);

        using (GameRun run = new GameRun(data))
        {
            // The second session reopens the same data, already signed in.
            run.WelcomedBack();
            Game game = OpenGame(run, gameId);
            UntilPlayable(run);
            Assert.Equal(6, game.LetterBag.RemainingCount);
            run.Do(() => run.Page<InGamePage>().OnOptionsButton());
            run.Do(() => Popup<OptionsPopup>(MenuPopups.OptionsPopup).OnBagButton());

            // With six tiles left, the bag button shows an information popup instead of the swap
            // popup.
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.SwapTilesPopup));
            InformationPopup popup = Popup<InformationPopup>(MenuPopups.InformationPopup);
            Assert.Equal("Swap Tiles", popup.transform.Find("nonHelpBg/Title").GetComponent<Text>().text);
            Assert.Equal("You cannot swap tils if there are fewer than 7 in the tile bag", popup.transform.Find("nonHelpBg/Information").GetComponent<Text>().text);
            // The refused swap leaves the turn with the local player.
            Assert.True(game.CurrentPlayer.IsLocalPlayer);
        }
    }

    [Fact]
    public void EmotesAreSavedWithTheGameUpToTheLimitAndReplayedWhenTheOpponentOpensIt()
    {
        string gameId = AliceChallengesBob(out string data, out string bobId);
        using (GameRun run = SignIn(data, "alice@example.com"))
        {
            Game game = OpenGame(run, gameId);
            UntilPlayable(run);
            InGamePage page = run.Page<InGamePage>();
            GameObject dialog = page.transform.Find("emoteDialog").gameObject;
            // The limit comes from the design configuration rather than being fixed in the test.
            int limit = GameRun.Game.designInformation.EmotesLimit;
            for (int i = 0; i < limit; i++)
            {
                run.Do(() => page.ShowEmoteDialog());
                Assert.True(dialog.activeSelf);
                UIEmoteButton[] buttons = page.GetComponentsInChildren<UIEmoteButton>();
                // Four buttons in this order; index 0 is "Hello!" and index 2 is "Good game!".
                Assert.Equal(new[] { "Hello!", "Nice word!", "Good game!", "Oops!" }, buttons.Select(b => b.textElement.text));
                run.Do(() => buttons[0].OnClick());
                Assert.False(dialog.activeSelf);
            }
            // The sender's own latest emote shows in the left bubble.
            Assert.True(page.transform.Find("leftBubbleBackground").gameObject.activeSelf);
            Assert.Equal("Hello!", page.transform.Find("leftBubbleBackground/message").GetComponent<Text>().text);
            // one more this turn: the cooldown popup instead of the dialog
            run.Do(() => page.ShowEmoteDialog());
            Assert.True(UIManager.Instance.IsPopupActive(MenuPopups.EmoteCooldownPopup));
            Assert.False(dialog.activeSelf);
            // Emotes sent by Alice are saved into Bob's queue of actions, read here through Emotes
            // with his id.
            run.Until(() => Emotes(run, game, bobId).Length == limit, "the emotes saved");
            // Each entry is saved under the id "hello" and marked New until Bob sees it.
            Assert.All(Emotes(run, game, bobId), e => { Assert.Equal("hello", e["Data"]["EmoteId"].Value); Assert.True(e["New"].AsBool); });
        }
        using (GameRun run = SignIn(data, "bob@example.com"))
        {
            Game game = OpenGame(run, gameId);
            // In Bob's view, the opponent's emotes replay in the right bubble.
            Transform bubble = run.Page<InGamePage>().transform.Find("rightBubbleBackground");
            run.Until(() => bubble.gameObject.activeSelf && bubble.Find("message").GetComponent<Text>().text == "Hello!", "Alice's emote replayed");
            UntilPlayable(run);
            // Once the replay is done, no unseen action is left in his queue.
            Assert.Null(game.LocalPlayer.AnimQueue.GetNextUnseenAction());
            // Seeing the emotes writes New back as false on each entry.
            run.Until(() => Emotes(run, game, bobId).All(e => !e["New"].AsBool), "the emotes saved as seen");

            // Bob answers with an emote on his turn; after its bubble his pass turns the page to Alice's turn
            InGamePage page = run.Page<InGamePage>();
            run.Do(() => page.ShowEmoteDialog());
            run.Do(() => page.GetComponentsInChildren<UIEmoteButton>()[2].OnClick());
            // The options button is used only after the emote scrim clears.
            run.Until(() => !page.IsEmoteScrim, "the bubble gone");
            run.Do(() => page.OnOptionsButton());
            run.Do(() => Popup<OptionsPopup>(MenuPopups.OptionsPopup).OnPassTurnButton());
            run.Until(() => !GameRun.Game.saveStateManager.IsSumbittingMove() && !game.CurrentPlayer.IsLocalPlayer, "the pass saved");
            // The turn indicator moves to the opponent's side, on the right.
            Assert.True(page.transform.Find("rightPlayerTurnInd").gameObject.activeSelf);
            Assert.False(page.transform.Find("leftPlayerTurnInd").gameObject.activeSelf);
        }
    }

    [Fact]
    public void AChallengeTheOtherPlayerRejectsShowsAsRejectedWhenOpened()
    {
        string gameId = AliceChallengesBob(out string data, out string bobId);
        using (GameRun run = SignIn(data, "bob@example.com"))
        {
            // The challenge appears as a main-page cell carrying the game's id. Tapping it opens
            // the accept/reject popup rather than the game.
            run.Until(() => run.Page<MainPage>().GetComponentsInChildren<UIMainPageGames>().Any(cell => cell.GetGameId() == gameId), "the challenge");
            run.Do(() => run.Page<MainPage>().GetComponentsInChildren<UIMainPageGames>().First(cell => cell.GetGameId() == gameId).OnTap());
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.AcceptRejectGamePopup), "the challenge's popup");
            run.Do(() => Popup<AcceptRejectGamePopup>(MenuPopups.AcceptRejectGamePopup).OnReject());
            run.Until(() => !UIManager.Instance.IsPopupActive(MenuPopups.AcceptRejectGamePopup), "the challenge rejected");
            Assert.Equal(MenuPages.MainPage, UIManager.Instance.ActivePageType);
        }
        using (GameRun run = SignIn(data, "alice@example.com"))
        {
            Game game = OpenGame(run, gameId);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.RejectedGamePopup), "the rejected game's popup");
            // A rejected game counts as over, yet it shows the rejected popup instead of the game
            // over popup.
            Assert.Equal("Rejected", game.WinLossStatus);
            Assert.True(game.IsGameOver);
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.GameOverPopup));
            RejectedGamePopup rejected = Popup<RejectedGamePopup>(MenuPopups.RejectedGamePopup);
            Assert.Equal("The game with Bob was declined.", rejected.transform.Find("description").GetComponent<Text>().text);
            run.Do(() => rejected.OnMainMenu());
            run.UntilPage(MenuPages.MainPage);
            // the game left, a pull of the list downloads the games again and rebuilds it
            MainPage main = run.Page<MainPage>();
            run.Until(() => main.IsTransitionInFinished, "the main page shown");
            // The existing cell object is kept. After the pull, the list counts as rebuilt once
            // that object is gone, and a new cell for the same game must still be there.
            UIMainPageGames cell = StartTests.GameCells(main).Single(c => c.GetGameId() == gameId);
            StartTests.Pull(run, main.GetComponentInChildren<UIGamesRefreshPull>(), 250f);
            // The wait also requires the state machine to be back in its Menu state.
            run.Until(() => GameRun.Game.stateMachine.GetCurrentState(GameStates.Menu) != null && !StartTests.GameCells(main).Contains(cell), "the list rebuilt");
            Assert.Contains(StartTests.GameCells(main), c => c.GetGameId() == gameId);
        }
    }

    [Fact]
    public void AChallengeWhoseDetailIsGoneOnTheServerLeavesTheMainPageUsable()
    {
        string gameId = AliceChallengesBob(out string data, out string bobId);
        // The server has lost Bob's copy of the game (its summary stays in his list)
        string file = System.IO.Path.Combine(data, "firebase-database.json");
        JSONNode database = JSON.Parse(System.IO.File.ReadAllText(file));
        database["local"]["UserGameStates"][bobId]["GameDetail"][gameId] = null;
        System.IO.File.WriteAllText(file, database.ToString());

        using (GameRun run = SignIn(data, "bob@example.com"))
        {
            MainPage main = run.Page<MainPage>();
            run.Until(() => StartTests.GameCells(main).Any(c => c.GetGameId() == gameId), "the challenge");
            run.Do(() => StartTests.GameCells(main).First(c => c.GetGameId() == gameId).OnTap());
            // The tap starts a load of the missing detail. The test waits for the page to stop
            // loading.
            run.Until(() => !main.isGameAlreadyLoading(), "the failed load given up", 60);
            // The failed load leaves no spinner and keeps the main page active.
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.SpinnerPopup));
            Assert.Equal(MenuPages.MainPage, UIManager.Instance.ActivePageType);
            // back in the menu: a pull of the list downloads the games again and rebuilds it
            run.Until(() => main.IsTransitionInFinished, "the main page shown");
            UIMainPageGames cell = StartTests.GameCells(main).First(c => c.GetGameId() == gameId);
            StartTests.Pull(run, main.GetComponentInChildren<UIGamesRefreshPull>(), 250f);
            run.Until(() => !StartTests.GameCells(main).Contains(cell), "the list rebuilt");
        }
    }

    [Fact]
    public void AWordReachingACelebrationThresholdShowsItsCongrats()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            // the rack's best word, as the game's move finder lists them: 12 points ("maria"), past the config's first
            // threshold (10: "Great word!") and short of the second (20: "Amazing word!")
            MoveOption best = run.RackMoves(game).OrderByDescending(o => o.points).First();
            Assert.Equal(12, best.points);
            run.Lay(game, best);
            // Laying the tiles alone raises no popup; the congrats follows the saved play.
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.InformationPopup));
            PlayAndWaitForSave(run, game);

            Assert.Equal(12, game.LocalPlayer.Score);
            InformationPopup popup = Popup<InformationPopup>(MenuPopups.InformationPopup);
            Assert.Equal("Congrats!", popup.transform.Find("nonHelpBg/Title").GetComponent<Text>().text);
            // With 12 points, at least 10 but under 20, the first threshold's text is shown.
            Assert.Equal("Great word!", popup.transform.Find("nonHelpBg/Information").GetComponent<Text>().text);
        }
    }

    [Fact]
    public void XpPastTheLevelsNeedRaisesThePlayersLevelShownOnTheMainPageAndTheProfile()
    {
        string data, userId;
        // The first session only creates a guest; its data folder and user id are kept for the
        // edit below.
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            (data, userId) = (run.Data, GameRun.User.UserId);
        }
        // Two XP short of level 2 (100 XP), as the server keeps the player
        string file = System.IO.Path.Combine(data, "firebase-database.json");
        JSONNode database = JSON.Parse(System.IO.File.ReadAllText(file));
        // The guest's XpBeyondLevel is set to 98 directly in the saved user detail.
        database["local"]["UserStates"]["UserDetail"][userId]["Level"]["XpBeyondLevel"] = 98;
        System.IO.File.WriteAllText(file, database.ToString());

        using (GameRun run = new GameRun(data))
        {
            run.WelcomedBack();
            Func<string> level = () => run.Page<MainPage>().transform.Find("levelWidget/levelText").GetComponent<Text>().text;
            Assert.Equal("1", level());
            // a new game's 5 XP (the config's StartGame reward) reach level 2
            run.StartSmartMatch();
            // 98 + 5 = 103. With 100 needed, the player reaches level 2 with 3 XP left over.
            Assert.Equal((2, 3), (GameRun.User.PlayerLevel.CurrentLevel, GameRun.User.XpEarnedSinceLastLevelUp));
            // Going back to the main page lets its level widget show the new level.
            run.Do(() => run.Page<InGamePage>().OnBackButton());
            run.UntilPage(MenuPages.MainPage);
            Assert.Equal("2", level());
            run.Do(() => run.Page<MainPage>().OnSettingsButton());
            run.UntilPage(MenuPages.ProfilePage);
            Assert.Equal("2", run.Page<ProfilePage>().transform.Find("levelText").GetComponent<Text>().text);
            // The new level is also written to the saved user.
            run.Until(() => run.SavedUser()["Level"]["Level"].AsInt == 2, "the level saved");
        }
    }

    // The emotes in a player's queue of what happened while away, as the server keeps the game
    static JSONNode[] Emotes(GameRun run, Game game, string userId)
    {
        JSONNode detail = SavedGame(run, game, userId);
        // The saved detail holds Player1 and Player2. If Player1 does not carry userId, Player2 is
        // taken.
        JSONNode player = detail["Player1"]["UserId"].Value == userId ? detail["Player1"] : detail["Player2"];
        // Only actions of type "E" are emotes.
        return Items(player["AnimQueue"]["Actions"]).Where(a => a["Type"].Value == "E").ToArray();
    }

    // Bob signs up on the device, then Alice does, finds him, starts a game against him and plays a word through the
    // centre; gives the game's id
    static string AliceChallengesBob(out string data, out string bobId)
    {
        // This returns the new data folder and Bob's user id.
        data = NewUserWithEmail("bob@example.com", "secret1", "Bob", out bobId);
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            SignUpWithEmail(run, "alice@example.com", "secret1", "Alice");
            // The search result for Bob becomes the opponent of the new game.
            StartGameAndPlayAWord(run, SearchUser(run, "Bob"));
            // The id is read before the run is disposed at the end of the using block.
            return GameRun.Game.userData.currentPlayingGame.GameId;
        }
    }

    // A start of the device (last used with an email account) where a player signs in with theirs
    static GameRun SignIn(string data, string email)
    {
        // The caller owns the returned run and disposes it; every caller here wraps it in using.
        GameRun run = StartWithoutSavedSignIn(data);
        SignInWithEmail(run, email, "secret1");
        return run;
    }

    // The board and the rack are up, and what happened while away has played
    static void UntilPlayable(GameRun run)
    {
        // The emote scrim must be gone, so replays have finished, and the rack view must hold
        // seven tiles.
        run.Until(() => !run.Page<InGamePage>().IsEmoteScrim && RackView().GetCurrentLetters().Count == 7, "the board and the rack");
    }

    /// <summary>
    /// The popup must be active, since its game object is taken from UIManager's active popups.
    /// </summary>
    static T Popup<T>(MenuPopups popup) where T : Component { return UIManager.Instance.GetActivePopup(popup).GetComponent<T>(); }
}
