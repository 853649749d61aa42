/*
 * End-to-end xUnit tests that drive the menus and story games through a GameRun, built from a new
 * player's data or from data saved by an earlier run. Each step calls a page's or popup's handler
 * inside run.Do, then waits on run.Until or run.UntilPage before asserting on the in-memory User,
 * its mission and campaign progress, the saved user JSON or recorded analytics events. Tests that
 * span a restart take run.Data from one using block, start a second GameRun with it, and shift
 * FirebaseApp.ClockAhead to move the day's end or a cooldown closer. The static helpers at the end
 * chain into each other: OpenLevel seeds Unity's Random and taps a map node, StartLevel plays
 * through the AI's turn, PlayBestWord ends the player's turn, and WinLevel, BackOnMap,
 * PlayForMissions and WinAndLeaveForMainPage string these into whole level flows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DeltaDNA;
using Firebase;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Around the games: the missions (objectives) and the letter collection their rewards fill, and the story mode (the
// campaign): its map, its levels against the campaign AI, the cooldown between them and the chest on the way.
public class MetaTests
{
    /// <summary>
    /// Read again on each access, so it always gives the user of whichever run is current.
    /// </summary>
    static User User { get { return GameRun.User; } }
    /// <summary>
    /// The tests index this list by slot: index 0 is taken as the start-a-game mission and index 1
    /// as the coins mission, matching the order the missions page shows.
    /// </summary>
    static List<ObjectiveProgress> Missions { get { return User.ObjectivesProgressManager.Progresses; } }

    [Fact]
    public void ANewPlayersMissionsProgressInAGameWithToastsAndAreCollected()
    {
        // WelcomedBack returns the run itself, so the run can be built and welcomed in one
        // expression.
        using (GameRun run = new GameRun(GameRun.NewPlayer()).WelcomedBack())
        {
            // The day's missions, shown on the main page, one a slot: those a new player (champ level 1) is eligible for
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.MissionToastsPopup), "the day's missions");
            // The missions page is opened only once the toasts popup has appeared, so the day's
            // missions exist before the page lists them.
            OpenMissions(run);
            Assert.Equal(new[] { "Start a game", "Collect 30 coins", "Finish 3 games" }, Shown(run).Select(item => Banner(item).text));
            // A new player's missions all start with no progress, so every progress text begins
            // with "0/".
            Assert.All(Shown(run), item => Assert.StartsWith("0/", item.progressText.text));
            ObjectiveProgress startGame = Missions[0], coins = Missions[1];
            // The letters are sorted before comparing, so the test does not depend on which of the
            // two missions carries which letter; these are the two letters of the "Go" collection
            // the collection test completes.
            Assert.Equal(new[] { "G", "O" }, new[] { startGame, coins }.Select(m => m.LetterReward.DisplayLetter).OrderBy(l => l));
            // PlayForMissions starts from the main page, so the test leaves the missions page
            // first.
            run.Do(() => UIManager.Instance.GetActivePage().BottomTabBar.OnGamesButton());
            run.UntilPage(MenuPages.MainPage);

            // Starting a story level accomplishes the first: collected from its toast, its coins move the second on
            Game game = PlayForMissions(run);
            Assert.Equal(ObjectiveStatus.Collected, startGame.Status);
            Assert.Equal(1, User.QuantityForItem(startGame.LetterReward.Item));
            // This is polled rather than asserted at once, because the saved copy of the user can
            // lag behind the in-memory one.
            run.Until(() => run.SavedUser()["Inventory"]["Items"][startGame.LetterReward.Item.ItemId]["Earned"].AsInt == 1, "the letter saved");
            // Toast returns null until a matching toast is shown, so the first check uses ?. and
            // the second runs only once that check has passed.
            run.Until(() => Toast(coins)?.progressText.text == "10/30" && Toast(coins).IncompleteState.activeSelf, "the mission's progress toast");
            // The level's coins accomplish it; the missions page collects it
            WinAndLeaveForMainPage(run, game);
            Assert.Equal(ObjectiveStatus.Accomplished, coins.Status);
            // 30 is the 10 coins already counted before the win plus the 20 the win brings, which
            // meets the mission's amount of 30.
            Assert.Equal(30, User.QuantityForItemId(Item.SoftCurrency));
            OpenMissions(run);
            // Opening the missions page is what moves the accomplished mission from Accomplished
            // to Collected.
            Assert.Equal(ObjectiveStatus.Collected, coins.Status);
            Assert.True(Shown(run)[1].completedContainer.activeSelf);
            // Collecting the coins mission adds its 20 coins: 30 + 20 = 50.
            Assert.Equal(50, User.QuantityForItemId(Item.SoftCurrency));
            Assert.Equal(1, User.QuantityForItem(coins.LetterReward.Item));
            // The story level just won does not count toward the third mission, which stays at 0
            // of 3.
            Assert.Equal("0/3 Completed", Shown(run)[2].progressText.text);
        }
    }

    [Fact]
    public void MissionsLeftUnfinishedWhenTheDayEndsAreTrashedAndTheirSlotsWaitTheirCooldown()
    {
        string data;
        int dayEnd;
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // run.Data is taken inside the first block so the second run starts from exactly this
            // signed-up player.
            data = run.Data;
            // This is an absolute epoch time, compared later with each mission's ExpirationDate.
            dayEnd = User.ObjectivesProgressManager.GetNextDailyExpiration();
        }
        using (GameRun run = new GameRun(data))
        {
            // The player comes back a few seconds before the day's end, and watches the missions page as the day ends
            FirebaseApp.ClockAhead = TimeSpan.FromSeconds(dayEnd - 5 - Epoch.CurrentClientTime());
            run.WelcomedBack();
            OpenMissions(run);
            Assert.All(Missions, mission => Assert.Equal(dayEnd, mission.ExpirationDate));
            Assert.All(Shown(run), item => Assert.True(item.activeContainer.activeSelf));
            // The day ends in real time about five seconds later, so the poll sleeps between
            // checks until every mission's Objective has been cleared.
            run.Until(() => { Thread.Sleep(10); return Missions.All(mission => mission.Objective == null); }, "the day's end", 1000);

            int cooldown = ObjectiveSlotManager.Instance.SlotForId("Easy").Cooldown;
            // Cooldown holds an absolute time; the two-second slack covers the whole seconds that
            // pass between the missions being trashed and this check.
            Assert.All(Missions, mission => Assert.InRange(mission.Cooldown - Epoch.Current(), cooldown - 2, cooldown));
            run.Until(() => Shown(run).All(item => item.cooldownContainer.activeSelf && !item.activeContainer.activeSelf
                && ShowsAbout(item.cooldownText.text, cooldown)), "the cooldowns counting down");
            // Back on the page, the slots still wait: no new missions during the cooldown
            run.Do(() => UIManager.Instance.GetActivePage().BottomTabBar.OnGamesButton());
            run.UntilPage(MenuPages.MainPage);
            OpenMissions(run);
            // The missions stay empty after the player returns to the page, because the slots are
            // still cooling down.
            Assert.All(Missions, mission => Assert.Null(mission.Objective));
            Assert.All(Shown(run), item => Assert.True(item.cooldownContainer.activeSelf));
        }
    }

    [Fact]
    public void AMissionCountsOnlyTheEventsItsFilterMatchesUpToItsAmountAndIsOfferedOnlyToEligiblePlayers()
    {
        using (GameRun run = new GameRun(GameRun.NewPlayer()).WelcomedBack())
        {
            // The mission is found by its id rather than by its slot, since only its counting is
            // tested here.
            ObjectiveProgress coins = Missions.Single(mission => mission.Objective.Id == "CollectCoins");
            ItemManager items = GameManager.Instance.itemManager;
            // Gems, a letter and spent coins are not collected coins
            run.Do(() =>
            {
                // Only the last of these four events is a collected coin, so progress goes from 0
                // to 12; the gems, the letter and the spent coins add nothing.
                ObjectiveEvents.RegisterCollectItemEvent(items.getItemById(Item.HardCurrency), 5);
                ObjectiveEvents.RegisterCollectItemEvent(coins.LetterReward.Item, 1);
                ObjectiveEvents.RegisterSpendItemEvent(Item.SoftCurrency, 10);
                ObjectiveEvents.RegisterCollectItemEvent(items.getItemById(Item.SoftCurrency), 12);
            });
            Assert.Equal(12, coins.Progress);
            Assert.Equal(ObjectiveStatus.InProgress, coins.Status);
            // A further 100 coins would take progress to 112, but it is capped at the mission's
            // amount of 30, which also marks the mission Accomplished.
            run.Do(() => ObjectiveEvents.RegisterCollectItemEvent(items.getItemById(Item.SoftCurrency), 100));
            Assert.Equal(30, coins.Progress);
            Assert.Equal(ObjectiveStatus.Accomplished, coins.Status);

            // The easy slot's other mission (play words) needs champ level 2: a level 1 player has none left to be offered
            ObjectiveProgress spare = new ObjectiveProgress(User.ObjectivesProgressManager, "Easy");
            JSONObject player = User.GetUserData();
            Assert.Equal(1, player["ChampLevel"].AsInt);
            // ChooseObjective returns false when the player data is eligible for no objective left
            // in the slot.
            Assert.False(spare.ChooseObjective(player, Epoch.Current()));
            // Raising ChampLevel in the same player data is enough to make the play-words
            // objective eligible.
            player["ChampLevel"] = 2;
            Assert.True(spare.ChooseObjective(player, Epoch.Current()));
            Assert.Equal("PlayWords", spare.Objective.Id);
        }
    }

    [Fact]
    public void CollectedLettersShowOnTheCollectionPageAndTheFullCollectionGivesItsPrize()
    {
        using (GameRun run = new GameRun(GameRun.NewPlayer()).WelcomedBack())
        {
            // This collection's grand prize is the one given once both of its letters are owned.
            LettersCollection collection = LettersCollectionManager.Instance.GetLettersCollectionWithId("Go");
            // Each of two missions brings a letter of the collection: a story level's start and its coins
            WinAndLeaveForMainPage(run, PlayForMissions(run));
            OpenMissions(run);
            // No gems yet: the collection's prize is not given until the collection page has been
            // viewed.
            Assert.Equal(0, User.QuantityForItemId(Item.HardCurrency));

            run.Do(() => run.Page<ObjectiveListPage>().OnClickLettersCollectionButton());
            run.UntilPage(MenuPages.LettersCollectionPage);
            Assert.Equal(new[] { "G", "O" }, OwnedLetters(run));
            // Viewing the collection page with every letter owned completes the grand prize and
            // adds its 10 gems.
            Assert.True(User.LettersCollectionProgress.IsPrizeCompleted(collection.GrandPrize));
            Assert.Equal(10, User.QuantityForItemId(Item.HardCurrency));
            run.Until(() => run.SavedUser()["Inventory"]["Items"][Item.HardCurrency]["Earned"].AsInt == 10, "the prize saved");
            // "Go_All" is the prize id saved under the "Go" collection's completed prizes.
            Assert.Contains("\"Go_All\"", run.SavedUser()["LettersCollectionProgress"]["Progress"]["Go"]["CompletedPrizes"].ToString());
            // Seen again, it is not given twice
            run.Do(() => run.Page<LettersCollectionPage>().Close());
            run.UntilPage(MenuPages.ObjectiveListPage);
            run.Do(() => run.Page<ObjectiveListPage>().OnClickLettersCollectionButton());
            run.UntilPage(MenuPages.LettersCollectionPage);
            Assert.Equal(10, User.QuantityForItemId(Item.HardCurrency));
        }
    }

    [Fact]
    public void AStoryLevelIsPlayedAgainstItsCampaignAIAndItsWinOpensTheNextNodeAfterItsCooldown()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // A locked node says so and opens no level
            run.Do(() => run.Page<MainPage>().OnStoryModeButton(1));
            run.UntilPage(MenuPages.CampaignPage);
            // The input scrim stays active while the map's first-time intro plays, and taps made
            // before it clears would not reach the nodes.
            run.Until(() => !run.Page<CampaignPage>().transform.Find("inputScrim").gameObject.activeSelf, "the map's intro");
            // Node 1 stays locked until level 0 has been won, so tapping it shows the information
            // popup instead of the level popup.
            run.Do(() => Node(run.Page<CampaignPage>(), 1).OnTap());
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.CampaignLevelSelectPopup));
            Assert.Contains(run.Popup<InformationPopup>(MenuPopups.InformationPopup).GetComponentsInChildren<Text>(), text => text.text == "Keep playing and winning levels to unlock this level.");
            run.Do(() => { run.Popup<InformationPopup>(MenuPopups.InformationPopup).Close(); run.Page<CampaignPage>().OnBackButton(); });
            run.UntilPage(MenuPages.MainPage);
            Game game = StartLevel(run, 0);

            // The level's game: its AI (who starts) against the player, with the level's turn limit
            CampaignLevelNode level = (CampaignLevelNode)CampaignConfigManager.Instance.CampaignNodeForId("Story1_Level1");
            Assert.Equal(GameStartMode.Campaign, game.GameStartMode);
            Assert.Equal(AIPlayerManager.Instance.GetCampaignAiForId(level.campaignAiId).UserId, game.RemotePlayer.UserId);
            // With a turn limit of 1, the player's single word decides the level against the AI's
            // opening score.
            Assert.Equal(1, game.TurnLimit);
            // The AI moves first, and with the seed set in OpenLevel its word scores.
            Assert.True(game.RemotePlayer.Score > 0);
            CampaignProgress progress = User.campaignProgress.ActiveProgress;
            // While the level is being played, the campaign progress holds the id of its game; a
            // win or a resign clears it.
            Assert.Equal(game.GameId, progress.InProgressGameId);

            // The first level's game page teaches the game: the how-to-play slides, forward to the last and back
            run.Do(() => run.Page<InGamePage>().OnHowToPlayButton());
            HowToPlayPopup howToPlay = run.Popup<HowToPlayPopup>(MenuPopups.HowToPlayPopup);
            // Shows lists the three slides and then the back and next arrows: the first slide
            // shows with only the next arrow.
            Assert.Equal(new[] { true, false, false, false, true }, Shows(howToPlay));
            run.Do(() => { howToPlay.NextSlide(); howToPlay.NextSlide(); howToPlay.NextSlide(); });
            // Three taps on next stop at the last slide, where the next arrow hides and the back
            // arrow shows.
            Assert.Equal(new[] { false, false, true, true, false }, Shows(howToPlay));
            run.Do(() => howToPlay.PreviousSlide());
            // One tap back lands on the middle slide, where both arrows show.
            Assert.Equal(new[] { false, true, false, true, true }, Shows(howToPlay));
            run.Do(() => howToPlay.Close());

            PlayBestWord(run, game);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.CampaignGameOverPopup), "the level's end");
            // WinLossStatus holds the winner's user id, so matching the local player's id means
            // the player won.
            Assert.Equal(game.LocalPlayer.UserId, game.WinLossStatus);
            Assert.True(run.Popup<CampaignGameOverPopup>(MenuPopups.CampaignGameOverPopup).transform.Find("WinBanner").gameObject.activeSelf);
            // A freshly signed-up guest starts with no coins, so its balance equals the level's
            // victory coins.
            Assert.Equal(level.victoryReward.Items[Item.SoftCurrency], User.QuantityForItemId(Item.SoftCurrency));
            Assert.Equal(1, progress.ProgressNodeIndex);
            // Winning moves progress on to node 1, which stays TimeLocked until its cooldown has
            // run out.
            Assert.Equal(CampaignProgress.NodeState.TimeLocked, progress.ProgressNodeState);
            Assert.Null(progress.InProgressGameId);
            run.Until(() => run.SavedUser()["CampaignProgress"]["Campaigns"]["Story1"]["ProgressNodeIndex"].AsInt == 1, "the progress saved");

            run.Do(() => run.Popup<CampaignGameOverPopup>(MenuPopups.CampaignGameOverPopup).OnCloseButton());
            run.UntilPage(MenuPages.CampaignPage);
            CampaignPage map = run.Page<CampaignPage>();
            // Nodes 0, 1 and 3 are the three levels and node 2 is the chest, so one win reads 1 of
            // 3.
            Assert.Equal("1/3 Challengers Defeated", map.transform.Find("progressText").GetComponent<Text>().text);
            Assert.True(Node(map, 0).transform.Find("completedRoot").gameObject.activeSelf);
            Assert.True(Node(map, 1).transform.Find("timerWidget").gameObject.activeSelf);
            string timer = Node(map, 1).transform.Find("timerText").GetComponent<Text>().text;
            // The next node's cooldown is one hour, shown as a countdown such as "59m 58s".
            Assert.True(ShowsAbout(timer, 60 * 60), timer);

            // Back on the main page the finished level's game is archived, and tracked as such
            run.Do(() => map.OnBackButton());
            run.UntilPage(MenuPages.MainPage);
            // The archiveMatch event is polled for because it is recorded only once the main page
            // is reached.
            run.Until(() => Singleton<DDNA>.Instance.RecordedEvents.Any(e => e.Name == "archiveMatch"), "the level's game archived");
            Assert.Equal(game.GameId, Singleton<DDNA>.Instance.RecordedEvents.Last(e => e.Name == "archiveMatch").parameters.AsDictionary()["gameId"]);
        }
    }

    [Fact]
    public void AStoryLevelIsPlayedWithTheChampAndOutfitPickedInItsLobbyAnOwnedOneOnly()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // The user is given the champ alice and her gold outfit so the lobby has an owned
            // champ with two outfits.
            run.Do(() => User.AddItemGroup(new ItemGroup(new Dictionary<string, int> { { "alice", 1 }, { "alice_gold", 1 } }), 1));
            CampaignLevelPopup level = OpenLevel(run, 0);
            run.Do(() => level.OnHeroSelect());
            CampaignLobbyPopup lobby = run.Popup<CampaignLobbyPopup>(MenuPopups.CampaignLobbyPopup);
            // The lobby's champ cell for the given id; Single throws unless exactly one cell
            // matches.
            UIChamp Cell(string champId) => lobby.GetComponentsInChildren<UIChamp>().Single(cell => cell.champRef.ChampId == champId);

            // A champ not owned is refused
            run.Do(() => { Cell("nova").OnTap(); lobby.OnStart(); });
            Assert.Contains(run.Popup<InformationPopup>(MenuPopups.InformationPopup).GetComponentsInChildren<Text>(), text => text.text == "You don't own the champ!");
            run.Do(() => run.Popup<InformationPopup>(MenuPopups.InformationPopup).Close());

            // Alice's outfits show in the carousel, her equipped one selected in the middle; a tap on the other picks it
            Skin gold = SkinManager.Instance.SkinForId("alice_gold");
            Carousel outfits = lobby.GetComponentInChildren<Carousel>();
            // The selected outfit is the carousel cell nearest the centre, that is, the one with
            // the smallest absolute x.
            Sprite Selected() => outfits.GetComponentsInChildren<ChampCarouselCell>().OrderBy(cell => Math.Abs(cell.transform.localPosition.x)).First().GetComponentInChildren<ChampSprite>().Image.sprite;
            run.Do(() => Cell("alice").OnTap());
            run.Until(() => outfits.GetComponentsInChildren<ChampCarouselCell>().Length == 2, "alice's two outfits shown");
            Assert.Equal(SkinManager.Instance.SkinForId("alice_default").Image, Selected());
            ChampCarouselCell goldCell = outfits.GetComponentsInChildren<ChampCarouselCell>().Single(cell => cell.GetComponentInChildren<ChampSprite>().Image.sprite == gold.Image);
            // The click is simulated with the gold cell in the pointer's hovered list, which is
            // how the carousel tells which cell was tapped.
            run.Do(() => outfits.OnPointerClick(new PointerEventData(EventSystem.current) { hovered = { goldCell.gameObject } }));
            // The carousel animates, so the test waits until the gold cell is within a unit of the
            // centre.
            run.Until(() => Selected() == gold.Image && Math.Abs(goldCell.transform.localPosition.x) < 1f, "the gold outfit in the middle");
            run.Do(() => lobby.OnStart());
            // Confirming equips the gold outfit and closes the lobby, back to the level popup.
            run.Do(() => run.Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Confirm());
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.CampaignLobbyPopup));
            Assert.Equal(gold, User.GetEquippedSkin(gold.Champ));
            Champ alice = ChampManager.Instance.ChampForId("alice");
            Assert.Equal(alice.shortName, level.transform.Find("playerName").GetComponent<Text>().text);
            run.Do(() => level.OnPlayButton());
            run.UntilPage(MenuPages.InGamePage);
            // The game started from the level popup uses the outfit equipped in the lobby.
            Assert.Equal(gold, GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Skin);
        }
    }

    [Fact]
    public void AStoryNodeInCooldownIsOpenedAtOnceForItsPriceInCoins()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // WinLevel leaves the player on the map with node 1 cooling down and 20 coins from the
            // win.
            WinLevel(run, 0);
            CampaignPage map = run.Page<CampaignPage>();
            run.Do(() => Node(map, 1).OnTap());
            CampaignTimerSkipPopup skip = run.Popup<CampaignTimerSkipPopup>(MenuPopups.CampaignTimerSkipPopup);
            // An early start costs 10 coins at the start of the hour's cooldown; coinsAmount shows
            // the player's 20 coins.
            Assert.Equal("10", skip.transform.Find("coinsCost").GetComponent<Text>().text);
            Assert.Equal("20", skip.transform.Find("coinsAmount").GetComponent<Text>().text);

            run.Do(() => skip.OnPlayNowTapped());
            run.Do(() => run.Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Confirm());
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.CampaignTimerSkipPopup));
            // Paying for the early start leaves 20 - 10 = 10 coins.
            Assert.Equal(10, User.QuantityForItemId(Item.SoftCurrency));
            Assert.Equal(CampaignProgress.NodeState.Available, User.campaignProgress.ActiveProgress.ProgressNodeState);
            run.Until(() => run.SavedUser()["CampaignProgress"]["Campaigns"]["Story1"]["ProgressNodeState"].AsInt
                == (int)CampaignProgress.NodeState.Available, "the open node saved");
            // The saved inventory counts the 10 coins under Spent.
            Assert.Equal(10, run.SavedUser()["Inventory"]["Items"][Item.SoftCurrency]["Spent"].AsInt);
            run.Do(() => Node(map, 1).OnTap());
            // Once opened, tapping the node shows the level popup with its play button instead of
            // the skip popup.
            Assert.True(run.Popup<CampaignLevelPopup>(MenuPopups.CampaignLevelSelectPopup).transform.Find("playBtn").gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheChestOnTheStoryMapOpensWithItsRewardAfterTheLevelBeforeItAndTheLastLevelsWinEndsTheStoryWithItsReward()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            WinLevel(run, 0);
            run.Do(() => Node(run.Page<CampaignPage>(), 1).OnTap());
            // Node 1 is opened at once for its price so the test does not have to wait out the
            // hour.
            run.Do(() => run.Popup<CampaignTimerSkipPopup>(MenuPopups.CampaignTimerSkipPopup).OnPlayNowTapped());
            run.Do(() => run.Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Confirm());
            run.Do(() => run.Page<CampaignPage>().OnBackButton());
            run.UntilPage(MenuPages.MainPage);
            Game game = StartLevel(run, 1);
            PlayBestWord(run, game);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.CampaignGameOverPopup), "the level's end");
            run.Do(() => run.Popup<CampaignGameOverPopup>(MenuPopups.CampaignGameOverPopup).OnCloseButton());
            // The balance after level 1's win is kept so the chest's coins can be checked as a
            // difference.
            int coins = User.QuantityForItemId(Item.SoftCurrency);

            // Back on the map, the chest opens by itself
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.CampaignChestReveal), "the chest");
            CampaignChestRevealPopup chest = run.Popup<CampaignChestRevealPopup>(MenuPopups.CampaignChestReveal);
            // The texts are sorted as strings, so "5" comes before "50" whichever cell shows
            // which.
            Assert.Equal(new[] { "5", "50" }, chest.GetComponentsInChildren<Text>().Where(t => t.name.StartsWith("rewardCurrencyText"))
                .Select(t => t.text).OrderBy(t => t));
            run.Do(() => chest.OnChestTapped());
            run.Do(() => chest.OnCloseTapped());

            // The chest adds 50 coins and 5 gems; the player had no gems before.
            Assert.Equal(coins + 50, User.QuantityForItemId(Item.SoftCurrency));
            Assert.Equal(5, User.QuantityForItemId(Item.HardCurrency));
            CampaignProgress progress = User.campaignProgress.ActiveProgress;
            // Progress skips past the chest at node 2 to the last level at node 3.
            Assert.Equal(3, progress.ProgressNodeIndex);
            Assert.Equal(CampaignProgress.NodeState.Complete, progress.GetStateForNodeIndex(2));
            // The map shows the chest claimed and the last level cooling down
            CampaignMap map = run.Page<CampaignPage>().GetComponentInChildren<CampaignMap>();
            // Node 2 holds a treasure node, not a level node, so it is looked up by its own
            // component type.
            Assert.True(map.nodeLocations[2].GetComponentInChildren<CampaignTreasureNodeUI>().transform.Find("claimedRoot").gameObject.activeSelf);
            Assert.True(Node(run.Page<CampaignPage>(), 3).transform.Find("timerWidget").gameObject.activeSelf);
            run.Until(() => run.SavedUser()["CampaignProgress"]["Campaigns"]["Story1"]["ProgressNodeIndex"].AsInt == 3, "the progress saved");
            Assert.Equal(5, run.SavedUser()["Inventory"]["Items"][Item.HardCurrency]["Earned"].AsInt);

            // The last level, opened at once for its price: its win gives the level's reward, is recorded, and ends the story
            run.Do(() => Node(run.Page<CampaignPage>(), 3).OnTap());
            run.Do(() => run.Popup<CampaignTimerSkipPopup>(MenuPopups.CampaignTimerSkipPopup).OnPlayNowTapped());
            run.Do(() => run.Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Confirm());
            run.Do(() => run.Page<CampaignPage>().OnBackButton());
            run.UntilPage(MenuPages.MainPage);
            Game last = StartLevel(run, 3);
            PlayBestWord(run, last);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.CampaignEndedPopup), "the story's end");
            Assert.Equal(last.LocalPlayer.UserId, last.WinLossStatus);
            // The last level's win adds 10 gems to the 5 from the chest.
            Assert.Equal(5 + 10, User.QuantityForItemId(Item.HardCurrency));
            run.Until(() => run.SavedUser()["Inventory"]["Items"][Item.HardCurrency]["Earned"].AsInt == 15, "the reward saved");
            // buttonID is the node index of the level won, here the last level at 3.
            Assert.Equal("3", Singleton<DDNA>.Instance.RecordedEvents.Last(e => e.Name == "soloMapNodeWins").parameters.AsDictionary()["buttonID"]);
            // The progress reference taken before the last level still shows the completed state,
            // though the user no longer has an active progress.
            Assert.Equal(CampaignProgress.CampaignState.Completed, progress.State);
            Assert.Null(User.campaignProgress.ActiveProgress);
            Assert.Equal("You defeated every challenger!", run.Popup<CampaignEndedPopup>(MenuPopups.CampaignEndedPopup).transform.Find("info").GetComponent<Text>().text);
        }
    }

    [Fact]
    public void AStoryNodeInCooldownCannotStartItsPriceFallsWithTheTimeLeftAndItOpensWhenTheCooldownEnds()
    {
        string data;
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            WinLevel(run, 0);
            run.Do(() => run.Page<CampaignPage>().OnBackButton());
            run.UntilPage(MenuPages.MainPage);
            // The main page's story cell counts down; a tap leads to the price of an early start, not to the level
            CampaignMainPageCell cell = run.Page<MainPage>().GetComponentInChildren<CampaignMainPageCell>();
            Assert.True(cell.transform.Find("cooldownHolder").gameObject.activeSelf);
            string timer = cell.transform.Find("cooldownTimer").GetComponent<Text>().text;
            // The cell's timer text is "Ready in " followed by a countdown, so the prefix is
            // stripped before ShowsAbout reads the rest.
            Assert.True(timer.StartsWith("Ready in ") && ShowsAbout(timer.Substring("Ready in ".Length), 60 * 60), timer);
            run.Do(() => cell.OnTap());
            run.UntilPage(MenuPages.CampaignPage);
            Assert.True(UIManager.Instance.IsPopupActive(MenuPopups.CampaignTimerSkipPopup));
            // While the node is cooling down, a tap on the cell opens the skip popup and not the
            // level popup.
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.CampaignLevelSelectPopup));
            // The data is taken while the node is still cooling down, so both later runs start one
            // hour away from its opening.
            data = run.Data;
        }
        using (GameRun run = new GameRun(data))
        {
            // About half the cooldown later, half the price
            FirebaseApp.ClockAhead = TimeSpan.FromMinutes(31);
            run.WelcomedBack();
            run.Do(() => run.Page<MainPage>().GetComponentInChildren<CampaignMainPageCell>().OnTap());
            run.UntilPage(MenuPages.CampaignPage);
            CampaignTimerSkipPopup skip = run.Popup<CampaignTimerSkipPopup>(MenuPopups.CampaignTimerSkipPopup);
            Assert.Equal("5", skip.transform.Find("coinsCost").GetComponent<Text>().text);
            string timeLeft = skip.transform.Find("timeRemaining").GetComponent<Text>().text;
            // ShowsAbout takes the 29 minutes left as the upper end of its window.
            Assert.True(ShowsAbout(timeLeft, 29 * 60), timeLeft);
        }
        using (GameRun run = new GameRun(data))
        {
            // 61 minutes ahead, the hour's cooldown has run out.
            FirebaseApp.ClockAhead = TimeSpan.FromMinutes(61);
            run.UntilPage(MenuPages.MainPage);
            CampaignMainPageCell cell = run.Page<MainPage>().GetComponentInChildren<CampaignMainPageCell>();
            // With the cooldown over, the cell shows its start holder instead of the countdown.
            Assert.True(cell.transform.Find("startGameHolder").gameObject.activeSelf);
            run.Do(() => cell.OnTap());
            run.UntilPage(MenuPages.CampaignPage);
            Assert.True(run.Popup<CampaignLevelPopup>(MenuPopups.CampaignLevelSelectPopup).transform.Find("playBtn").gameObject.activeSelf);
            Assert.Equal(CampaignProgress.NodeState.Available, User.campaignProgress.ActiveProgress.ProgressNodeState);
        }
    }

    [Fact]
    public void AResignedStoryLevelLeavesTheMapAsItWasAndOffersARematch()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            Game game = StartLevel(run, 0);
            run.Do(() => run.Page<InGamePage>().OnOptionsButton());
            run.Do(() => run.Popup<OptionsPopup>(MenuPopups.OptionsPopup).OnResignButton());
            run.Do(() => run.Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Confirm());
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.CampaignGameOverPopup), "the level's end");

            CampaignGameOverPopup gameOver = run.Popup<CampaignGameOverPopup>(MenuPopups.CampaignGameOverPopup);
            // Resigning makes the AI the winner, so WinLossStatus holds the remote player's id.
            Assert.Equal(game.RemotePlayer.UserId, game.WinLossStatus);
            Assert.Equal("YOU'VE RESIGNED!", gameOver.transform.Find("LoseBannerText").GetComponent<Text>().text);
            Assert.True(gameOver.transform.Find("rematchButton").gameObject.activeSelf);
            CampaignProgress progress = User.campaignProgress.ActiveProgress;
            // The resign leaves the map as it was: node 0 still available, no game in progress and
            // no coins paid out.
            Assert.Equal(0, progress.ProgressNodeIndex);
            Assert.Equal(CampaignProgress.NodeState.Available, progress.ProgressNodeState);
            Assert.Null(progress.InProgressGameId);
            Assert.Equal(0, User.QuantityForItemId(Item.SoftCurrency));

            // A rematch goes back to the map with level 0's popup open and playable.
            run.Do(() => gameOver.OnRematchMenu());
            run.UntilPage(MenuPages.CampaignPage);
            Assert.True(run.Popup<CampaignLevelPopup>(MenuPopups.CampaignLevelSelectPopup).transform.Find("playBtn").gameObject.activeSelf);
        }
    }

    static void OpenMissions(GameRun run)
    {
        // The objectives button is taken from whichever page is active, so this works from any
        // page with a bottom tab bar.
        run.Do(() => UIManager.Instance.GetActivePage().BottomTabBar.OnObjectivesButton());
        run.UntilPage(MenuPages.ObjectiveListPage);
    }

    static UIObjectivesItem[] Shown(GameRun run)
    {
        // The missions page's items, one for each slot in the order the page shows them.
        return run.Page<ObjectiveListPage>().GetComponentsInChildren<UIObjectivesItem>();
    }

    // The description on the banner of the item's slot
    static Text Banner(UIObjectivesItem item)
    {
        // Single throws unless exactly one of the three banners is active, so each item is checked
        // to show a single slot's banner.
        return new[] { item.activeBannerEasy, item.activeBannerMedium, item.activeBannerHard }.Single(b => b.activeSelf)
            .transform.Find("Description").GetComponent<Text>();
    }

    static UIObjectivesProgressToast Toast(ObjectiveProgress mission)
    {
        // Matched by the mission's description on whichever banner is active; LastOrDefault takes
        // the newest matching toast and returns null when none is shown.
        return UIManager.Instance.GetComponentsInChildren<UIObjectivesProgressToast>().LastOrDefault(toast =>
            new[] { toast.BannerEasy, toast.BannerMedium, toast.BannerHard }.Any(b => b.activeSelf
                && b.transform.Find("Description").GetComponent<Text>().text == mission.Objective.Description));
    }

    static IEnumerable<string> OwnedLetters(GameRun run)
    {
        return run.Page<LettersCollectionPage>().transform.Find("lettersContainer").GetComponentsInChildren<LettersCollectionLetter>()
            .Where(letter => letter.letterOwned.gameObject.activeSelf).Select(letter => letter.letterOwned.text);
    }

    // A countdown as the game shows it ("59m 58s", "60m"): within a minute under the time given (the real seconds the
    // run has taken), or a second over it (the backend's clock counts whole seconds)
    static bool ShowsAbout(string countdown, int seconds)
    {
        // The regex accepts whole minutes with optional seconds and rejects other formats, such as
        // hours.
        Match time = Regex.Match(countdown, "^(\\d+)m(?: (\\d+)s)?$");
        if (!time.Success) return false;
        // For example, "59m 58s" gives 59 * 60 + 58 = 3598, and "60m" gives 3600.
        int shown = int.Parse(time.Groups[1].Value) * 60 + (time.Groups[2].Success ? int.Parse(time.Groups[2].Value) : 0);
        // With seconds set to 3600, both 3598 and 3600 lie in the window from 3541 to 3601, so
        // both pass.
        return shown > seconds - 60 && shown <= seconds + 1;
    }

    // The how-to-play popup's slides, then its back and next arrows: which are shown
    static bool[] Shows(HowToPlayPopup howToPlay)
    {
        // This relies on the popup having three slides, so the result holds five flags: three
        // slides, then back, then next.
        return howToPlay.slides.Concat(new[] { howToPlay.leftArrow, howToPlay.rightArrow }).Select(o => o.activeSelf).ToArray();
    }

    static CampaignLevelNodeUI Node(CampaignPage map, int index)
    {
        // This looks up the level node under the map's node location at that index; the chest at
        // index 2 carries a treasure node instead.
        return map.GetComponentInChildren<CampaignMap>().nodeLocations[index].GetComponentInChildren<CampaignLevelNodeUI>();
    }

    // From the main page: the story mode's map (once its first-time pan is over), the level's node and Play in its
    // popup; the level's board opens, the campaign AI (who starts) plays, then it is the player's turn. The racks and
    // the AI's word come from Unity's Random: from this seed the AI scores (it may pass on other racks) and the
    // player's best word beats it
    static Game StartLevel(GameRun run, int node)
    {
        // OpenLevel seeds Random before the map opens, so every level started here deals the same
        // racks.
        CampaignLevelPopup level = OpenLevel(run, node);
        run.Do(() => level.OnPlayButton());
        run.UntilPage(MenuPages.InGamePage);
        Game game = GameManager.Instance.userData.currentPlayingGame;
        // The player's turn is ready only once it is the local player's, the game data marks the
        // turn started, and the rack holds its full seven letters.
        run.Until(() => game.CurrentPlayer.IsLocalPlayer && game.DetailJSONObject["TurnStarted"].AsInt == 1
            && BoardMechanic.Instance.boardVisualCreation.BoardRack.GetCurrentLetters().Count == 7, "the AI's word and the player's turn");
        return game;
    }

    // From the main page: the story mode's map (once its first-time pan is over) and the level's popup
    static CampaignLevelPopup OpenLevel(GameRun run, int node)
    {
        // The seed is set before the map and the level open, so the racks and the AI's word come
        // out the same on every run.
        UnityEngine.Random.InitState(1);
        run.Do(() => run.Page<MainPage>().OnStoryModeButton(1));
        run.UntilPage(MenuPages.CampaignPage);
        CampaignPage map = run.Page<CampaignPage>();
        run.Until(() => !map.transform.Find("inputScrim").gameObject.activeSelf, "the map's intro");
        run.Do(() => Node(map, node).OnTap());
        return run.Popup<CampaignLevelPopup>(MenuPopups.CampaignLevelSelectPopup);
    }

    // The rack's best scoring word (blanks aside) laid tile by tile and played: against the easy AI of the first
    // levels, it wins the one-turn level
    static void PlayBestWord(GameRun run, Game game)
    {
        // An all-lowercase word holds no blank tile; of those moves, the highest scoring is laid.
        run.Lay(game, run.RackMoves(game).Where(o => o.word == o.word.ToLower()).OrderByDescending(o => o.points).First());
        run.Do(() => run.Page<InGamePage>().OnEndTurn());
    }

    // A level won from the main page, back on the map
    static void WinLevel(GameRun run, int node)
    {
        Game game = StartLevel(run, node);
        PlayBestWord(run, game);
        run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.CampaignGameOverPopup), "the level's end");
        // Unlike WinAndLeaveForMainPage, this asserts that the player won before leaving the game.
        Assert.Equal(game.LocalPlayer.UserId, game.WinLossStatus);
        BackOnMap(run);
    }

    // The game over popup closed, back on the map; the games' first-time prompt (offered while the next node cools
    // down) answered "not now"
    static void BackOnMap(GameRun run)
    {
        run.Do(() => run.Popup<CampaignGameOverPopup>(MenuPopups.CampaignGameOverPopup).OnCloseButton());
        run.UntilPage(MenuPages.CampaignPage);
        // The first-time prompt appears on the map after the win, and it is cancelled so it does
        // not cover later taps.
        run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.TutorialHelpWithChampPopup), "the games' first-time prompt");
        run.Do(() => run.Popup<TutorialHelpPopup>(MenuPopups.TutorialHelpWithChampPopup).OnCancel());
    }

    // From the main page, a story level for the day's missions: its start accomplishes the first, whose toast the
    // player taps to collect it; then it is the player's turn
    static Game PlayForMissions(GameRun run)
    {
        // Missions[0] is taken to be the start-a-game mission that starting a level accomplishes.
        ObjectiveProgress startGame = Missions[0];
        Game game = StartLevel(run, 0);
        // Starting the level is enough to accomplish the mission, before any word is played.
        Assert.Equal(ObjectiveStatus.Accomplished, startGame.Status);
        // The toast is tapped only once it shows "1/1" with its complete button, which then
        // collects the mission.
        run.Until(() => Toast(startGame)?.progressText.text == "1/1" && Toast(startGame).CompleteButton.activeSelf, "the accomplished mission's toast");
        run.Do(() => Toast(startGame).OnCompleteButton());
        return game;
    }

    static void WinAndLeaveForMainPage(GameRun run, Game game)
    {
        // This assumes the player's best word wins, as PlayBestWord states for the early levels,
        // since BackOnMap expects the win's first-time prompt.
        PlayBestWord(run, game);
        run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.CampaignGameOverPopup), "the level's end");
        BackOnMap(run);
        run.Do(() => run.Page<CampaignPage>().OnBackButton());
        run.UntilPage(MenuPages.MainPage);
    }
}
