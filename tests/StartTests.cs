/*
 * Each test drives the game through GameRun sessions that share one data folder. A first run
 * creates or signs up a player and keeps the folder path, and later runs reopen that folder to
 * check what the next start does. Config changes go into the folder's firebase-database.json
 * through SetConfig between runs, so they must come before the run that should see them. The
 * helpers at the bottom read that file back, collect opened URLs from engine log lines, count
 * recorded analytics events, and raise pushes, list pulls and banner lookups on the live UI
 * objects held in GameRun's static Game and User.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeltaDNA;
using Facebook.Unity;
using Firebase.Messaging;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The start and the app's life beyond the first sign-in: the recovery after starts that never finished loading, the
// upgrade and rate-us prompts of the config, Facebook sign-in, push notifications, the games list's refresh, presence and the
// offline bar, the home banners and interstitial ads.
public class StartTests
{
    [Fact]
    public void AfterThreeStartsThatNeverFinishedLoadingTheLoadErrorSignsInAgain()
    {
        // data keeps the first run's folder so each later run starts from the same saved state,
        // and userId lets the last run check that it signs back into the same account.
        string data, userId;
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            data = run.Data;
            userId = GameRun.User.UserId;
        }
        // Three starts stopped while loading: signed in, before the main page
        for (int i = 0; i < 3; i++)
            using (GameRun run = new GameRun(data))
                run.Until(() => GameRun.Game.userData.serverUser != null, "signed in");

        // This fourth start follows three that each stopped as soon as serverUser was set, before
        // the main page. After those three, it shows the load error instead of going on.
        using (GameRun run = new GameRun(data))
        {
            run.Until(() => PopupOpen(MenuPopups.InformationPopup), "the load error");
            InformationPopup popup = run.Popup<InformationPopup>(MenuPopups.InformationPopup);
            Assert.True(popup.transform.Find("helpBg").gameObject.activeSelf);
            Assert.Equal(new[] { "Load Error", "There was a problem trying to load your game." }, Texts(popup.transform.Find("helpBg")));
            // Thirty frames with the popup open show the error state holds: no exceptions, the
            // server user stays cleared, and FORCE_REAUTH_KEY is 1.
            Engine.RunFrames(30);
            Assert.Empty(run.Exceptions);
            Assert.Null(GameRun.Game.userData.serverUser);
            Assert.Equal(1, PlayerPrefs.GetInt(LocalSaveHandler.FORCE_REAUTH_KEY));

            // Not the silent sign-in of a saved user: the login signs in again
            run.Do(() => popup.Close());
            // The spinner is checked straight after the close, so the sign-in has to start within
            // that same step.
            Assert.True(PopupOpen(MenuPopups.SpinnerPopup));
            run.UntilPage(MenuPages.MainPage);
            Assert.Equal(userId, GameRun.User.UserId);
            // After the main page is reached, the reauth flag and the run-attempt counter are back
            // to 0, so a later start is not counted as another failed one.
            Assert.Equal(0, PlayerPrefs.GetInt(LocalSaveHandler.FORCE_REAUTH_KEY));
            Assert.Equal(0, PlayerPrefs.GetInt(GameManager.RunAttemptKey));
        }
    }

    [Fact]
    public void ANewerVersionInTheConfigIsOfferedAndTheStartGoesOnARequiredOneStopsIt()
    {
        // NewPlayer only prepares a data folder, so the config can be edited before any run reads
        // it.
        string data = GameRun.NewPlayer();
        SetConfig(data, "AppInfo", "LatestVersion", "1.0.12");
        using (GameRun run = new GameRun(data))
        {
            // The URL hook goes in before the confirm so the store address is caught; the list
            // fills as log lines arrive.
            List<string> opened = OpenedUrls();
            run.Until(() => PopupOpen(MenuPopups.ConfirmationPopup), "the upgrade prompt");
            ConfirmationPopup popup = run.Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup);
            Assert.Equal(new[] { "Upgrade available!", "You are running 1.0.11.0\n but 1.0.12 is available, would you like to update now?" }, Texts(popup));
            run.Do(() => popup.Confirm());
            // Confirming opens the store page once and does not hold up the start: the main page
            // still follows.
            Assert.Equal(new[] { StorePage }, opened);
            run.UntilPage(MenuPages.MainPage);
        }
        // ForceVersion is added to the same config, and the LatestVersion from the first run is
        // still set.
        SetConfig(data, "AppInfo", "ForceVersion", "1.0.12");
        using (GameRun run = new GameRun(data))
        {
            run.Until(() => PopupOpen(MenuPopups.NoEscapePopup), "the required upgrade");
            Assert.Equal(new[] { "Upgrade Required!", "You must upgrade to continue playing!\n(You are running version 1.0.11.0 but 1.0.12 is required.)" },
                Texts(run.Popup<NoEscapePopup>(MenuPopups.NoEscapePopup)));
            // After 300 frames there is still no signed-in user and no page, so the required
            // upgrade really stops the start.
            Engine.RunFrames(300);
            Assert.Empty(run.Exceptions);
            Assert.Null(GameRun.User);
            Assert.Equal(MenuPages.None, UIManager.Instance.ActivePageType);
        }
    }

    [Fact]
    public void TheRateUsPromptOfTheConfigOpensTheGamesStorePage()
    {
        string data = GameRun.NewPlayer();
        // The filter asks for ChampLevel of at least 1, which the new player meets, so the prompt
        // opens on the first start.
        SetConfig(data, "DesignInformation", "RateUsFilter", JSON.Parse("{\"ChampLevel\":{\"Min\":1}}"));
        using (GameRun run = new GameRun(data))
        {
            List<string> opened = OpenedUrls();
            run.Until(() => PopupOpen(MenuPopups.RateUsPopup), "the rate-us prompt");
            run.Do(() => run.Popup<RateUsPopup>(MenuPopups.RateUsPopup).OnRate());
            Assert.Equal(new[] { StorePage }, opened);
            Assert.False(PopupOpen(MenuPopups.RateUsPopup));
            // The saved user gains HasBeenRatingPrompted. It is waited for because the save lands
            // after the tap.
            run.Until(() => run.SavedUser()["HasBeenRatingPrompted"].AsBool, "the prompt saved");
        }
    }

    [Fact]
    public void FacebookSignInFromTheFirstPageThenTheNextStartSignsInSilently()
    {
        string data, userId;
        using (GameRun run = new GameRun())
        {
            data = run.Data;
            // A run with no sign-up stops on the first login page.
            run.UntilPage(MenuPages.InitialLoginPage);
            InitialLoginPage login = run.Page<InitialLoginPage>();
            // No Facebook account on the device: the login is cancelled and the page stays
            run.Do(() => login.OnFacebook());
            Assert.Equal(MenuPages.InitialLoginPage, UIManager.Instance.ActivePageType);
            Assert.False(PopupOpen(MenuPopups.SpinnerPopup));

            FB.SetStandInAccount("1001", "Fay Book", new List<string>());
            try
            {
                run.Do(() => login.OnFacebook());
                run.UntilPage(MenuPages.MainPage);
            }
            finally
            {
                // The account is cleared in finally so a failed wait does not leave it set for
                // other tests.
                FB.SetStandInAccount(null, null, null);
            }
            userId = GameRun.User.UserId;
            // The Facebook id goes into the user's database record, and the auth mode and
            // credentials go into PlayerPrefs, which the next start reads.
            Assert.Equal("1001", Database(data)["users"][userId]["FBID"].Value);
            Assert.Equal(LocalSaveHandler.AUTH_MODE_FB, PlayerPrefs.GetString(LocalSaveHandler.AUTH_MODE_KEY));
            Assert.Equal("1001", PlayerPrefs.GetString(LocalSaveHandler.USER_FB_CREDS_KEY));
        }
        using (GameRun run = new GameRun(data))
        {
            // The next start reaches the main page without the login page.
            run.UntilPage(MenuPages.MainPage);
            Assert.Equal(userId, GameRun.User.UserId);
        }
    }

    [Fact]
    public void ThePushTokenIsSavedAndAnOpenedPushOpensTheGameOrTheChatItIsAbout()
    {
        string data, userId, gameId, botId;
        using (GameRun run = new GameRun())
        {
            data = run.Data;
            run.SignUpAsGuest();
            userId = GameRun.User.UserId;
            string token = GameRun.Game.saveStateManager.FirebaseMessagingManager.firebaseToken;
            // The token is saved under the user's Tokens with a positive number as its value.
            Assert.StartsWith("token-", token);
            Assert.True(Database(data)["users"][userId]["Tokens"][token].AsDouble > 0);
            Game game = run.StartSmartMatch();
            gameId = game.GameId;
            botId = game.RemotePlayer.UserId;
            // Waiting for the game's GameSummary ensures the next run can find the game.
            run.Until(() => Database(data)["local"]["UserGameStates"][userId]["GameSummary"][gameId] != null, "the game saved");
        }
        // The app opened through an end-turn push: the game instead of the main page
        using (GameRun run = new GameRun(data))
        {
            // The push is raised only once signed in, so the game it names can be opened.
            run.Until(() => GameRun.Game.userData.serverUser != null, "signed in");
            // After the opened flag, Push takes its strings as key, value pairs: here gameId and
            // its id.
            run.Do(() => Push(NotificationMessageType.EndTurn, true, "gameId", gameId));
            run.UntilPage(MenuPages.InGamePage);
            Assert.Equal(gameId, GameRun.Game.userData.currentPlayingGame.GameId);
        }
        // On the main page: a push the player did not open is left alone, an opened chat push opens the chat
        using (GameRun run = new GameRun(data))
        {
            run.UntilPage(MenuPages.MainPage);
            // The room id comes from ChatManager's own mapping for the bot, as the chat push would
            // carry it.
            string room = ChatManager.GetRoomIdForUser(botId);
            run.Do(() => Push(NotificationMessageType.ChatMessage, false, "senderId", botId, "roomId", room));
            Engine.RunFrames(10);
            // After 10 frames, the push the player did not open has left the main page in place.
            Assert.Equal(MenuPages.MainPage, UIManager.Instance.ActivePageType);
            run.Do(() => Push(NotificationMessageType.ChatMessage, true, "senderId", botId, "roomId", room));
            run.UntilPage(MenuPages.UserChatPage);
            Assert.Equal(botId, run.Page<UserChatPage>().otherUserId);
        }
    }

    [Fact]
    public void PullingTheGamesListFarEnoughDownloadsTheGamesAgainAndRebuildsTheList()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            string gameId = run.StartSmartMatch().GameId;
            run.Do(() => run.Page<InGamePage>().OnBackButton());
            run.UntilPage(MenuPages.MainPage);
            MainPage main = run.Page<MainPage>();
            // The list is read only after the main page's transition in has finished.
            run.Until(() => main.IsTransitionInFinished, "the main page shown");
            UIMainPageGames cell = GameCells(main).Single();
            Assert.Equal(gameId, cell.GetGameId());
            UIGamesRefreshPull pull = main.GetComponentInChildren<UIGamesRefreshPull>();

            // The list let go 150 px down springs back; 250 px down refreshes the games
            Pull(run, pull, 150f);
            Engine.RunFrames(10);
            // Assert.Same checks it is the very same cell object, so the 150 px pull rebuilt
            // nothing.
            Assert.Same(cell, GameCells(main).Single());
            Pull(run, pull, 250f);
            // The refresh is done when the Menu state is current again and the old cell object is
            // gone from the list.
            run.Until(() => GameRun.Game.stateMachine.GetCurrentState(GameStates.Menu) != null && !GameCells(main).Contains(cell), "the list rebuilt");
            Assert.Equal(gameId, GameCells(main).Single().GetGameId());
            Assert.False(PopupOpen(MenuPopups.SpinnerPopup));
        }
    }

    [Fact]
    public void PausingTheAppSetsTheUserOfflineResumingOnlineAndNoNetworkShowsTheOfflineBar()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // The lambda re-reads the database file on each call, so each check sees the value
            // written after the last pause change.
            Func<JSONNode> user = () => Database(run.Data)["users"][GameRun.User.UserId];
            Assert.True(user()["onlineState"].AsBool);
            Engine.ApplicationPause(true);
            // The check comes straight after the pause call, so the offline state is written
            // within it.
            Assert.False(user()["onlineState"].AsBool);
            Engine.ApplicationPause(false);
            Assert.True(user()["onlineState"].AsBool);

            GameObject offlineBar = UIManager.Instance.transform.Find("offlineContainer").gameObject;
            Assert.False(offlineBar.activeSelf);
            // Reachability is restored in finally so later steps and tests run online.
            Application.internetReachability = NetworkReachability.NotReachable;
            try
            {
                run.Until(() => offlineBar.activeSelf, "the offline bar", 40);
            }
            finally
            {
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            }
            // With the network back, the offline bar hides again.
            run.Until(() => !offlineBar.activeSelf, "the offline bar gone", 40);
        }
    }

    [Fact]
    public void TheHomeBannersTakeTurnsAndATapOpensTheChampInTheShopOrTheGemStore()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // By priority: Merlin in the shop, then the gems
            MainPage main = run.Page<MainPage>();
            // The first banner shown leads to the shop with Merlin.
            run.Until(() => ShownBanner(main) != null, "the banners");
            run.Do(() => ShownBanner(main).OnTap());
            run.UntilPage(MenuPages.ShopPage);
            Transform champs = run.Page<ShopPage>().GetComponentInChildren<ShopTabChamps>().transform;
            Assert.Equal("MERLIN", champs.Find("champNameText").GetComponent<Text>().text);

            // The games button on the active page's bottom tab bar goes back to the main page.
            run.Do(() => UIManager.Instance.GetActivePage().BottomTabBar.OnGamesButton());
            run.UntilPage(MenuPages.MainPage);
            main = run.Page<MainPage>();
            run.Until(() => ShownBanner(main) != null, "the first banner");
            LobbyBannerCell first = ShownBanner(main);
            // The carousel moves on by itself: a different banner shows without any tap.
            run.Until(() => ShownBanner(main) != null && ShownBanner(main) != first, "the next banner");
            run.Do(() => ShownBanner(main).OnTap());
            // The store on its gems tab: its offers, not the coins tab's video
            IapsPage store = run.Popup<IapsPage>(MenuPopups.IapPopup);
            Assert.NotEmpty(store.GetComponentsInChildren<UIIapElement>());
            // The gem offers are there and the coins tab's video element is not, so the store
            // opened on its gems tab.
            Assert.Empty(store.GetComponentsInChildren<IncentVideoElement>());
        }
    }

    [Fact]
    public void AnInterstitialAdIsShownAfterAMoveOnceTheConfigAllowsAdsFromTheFirstMove()
    {
        string data = GameRun.NewPlayer();
        // A threshold and an interval of 1 let the very first move qualify for an ad.
        SetConfig(data, "DesignInformation", "AdMoveThreshold", 1);
        SetConfig(data, "DesignInformation", "AdMoveInterval", 1);
        using (GameRun run = new GameRun(data))
        {
            // A returning player: the missions' welcome, then a game whose start counts for a mission (its toast)
            run.WelcomedBack();
            Game game = run.StartSmartMatch();
            // Events are counted before the move, so the check is for exactly one more.
            int shown = Events("interstitialAdWatched");
            run.PlayAWord(game);
            run.Until(() => Events("interstitialAdWatched") == shown + 1, "the interstitial ad");
            Assert.False(AdsManager.Instance.IsPlayingAd);
            // Once the ad is over, none is playing and no other is due at once.
            Assert.False(AdsManager.Instance.ShouldShowInterstitial());
        }
    }

    // ---- the player's steps and what they see ----

    // The game's store page in the config (AppInfo.SoftUpdateLink, this platform's)
    const string StorePage = "http://localhost/store/ios/com.example.wordgame";

    // The addresses the game opens from now on (the engine stand-in logs them)
    static List<string> OpenedUrls()
    {
        var opened = new List<string>();
        // Substring(21) drops the 21-character "Application.OpenURL: " prefix and keeps only the
        // address.
        Engine.LogHandler += (type, message) => { if (message.StartsWith("Application.OpenURL: ")) opened.Add(message.Substring(21)); };
        return opened;
    }

    static bool PopupOpen(MenuPopups popup) { return UIManager.Instance.IsPopupActive(popup); }

    static string[] Texts(Component holder)
    {
        // Empty labels are dropped, so only the non-empty texts are compared, in hierarchy order.
        return holder.GetComponentsInChildren<Text>().Select(text => text.text).Where(text => text != "").ToArray();
    }

    static JSONNode Database(string data)
    {
        // Each call reads the file afresh, giving a snapshot of the database at that moment.
        return JSON.Parse(File.ReadAllText(Path.Combine(data, "firebase-database.json")));
    }

    static int Events(string name)
    {
        // Counts every recorded DDNA event of that name since the start of the process.
        return Singleton<DDNA>.Instance.RecordedEvents.Count(e => e.Name == name);
    }

    /// <summary>The game server changes the config (local/ConfigVersions/Main) in the data folder's database, which
    /// the next start downloads.</summary>
    static void SetConfig(string data, string section, string key, JSONNode value)
    {
        // The whole file is read, one config key is set, and the file is written back.
        JSONNode database = Database(data);
        database["local"]["ConfigVersions"]["Main"][section][key] = value;
        File.WriteAllText(Path.Combine(data, "firebase-database.json"), database.ToString());
    }

    /// <summary>A push arrives, opened by the player (the app brought up through it) or not.</summary>
    static void Push(NotificationMessageType type, bool opened, params string[] data)
    {
        // NotificationOpened tells the handler whether the player brought the app up through this
        // push.
        var message = new FirebaseMessage { NotificationOpened = opened };
        message.Data["type"] = type.ToString();
        // The strings are taken as key, value pairs: an odd count makes data[i + 1] run past the
        // end.
        for (int i = 0; i < data.Length; i += 2) message.Data[data[i]] = data[i + 1];
        FirebaseMessaging.RaiseMessageReceived(message);
    }

    // The main page's game cells (not the cell prefabs on the page)
    internal static UIMainPageGames[] GameCells(MainPage main)
    {
        // Cells whose parent is the page itself are the prefabs, so they are left out.
        return main.GetComponentsInChildren<UIMainPageGames>().Where(cell => cell.transform.parent != main.transform).ToArray();
    }

    /// <summary>The player drags the games list down by that far and lets go.</summary>
    internal static void Pull(GameRun run, UIGamesRefreshPull pull, float distance)
    {
        // Lowering the content's top edge by the distance stands in for the drag: 250 gives an
        // offsetMax of (0, -250) before the release is handled.
        pull.GetComponent<ScrollRect>().content.offsetMax = new Vector2(0f, -distance);
        run.Do(() => pull.OnEndDrag(new PointerEventData(EventSystem.current)));
    }

    // The banner at the carousel's centre (none while it slides), one of the copies of the carousel's prefab cell
    internal static LobbyBannerCell ShownBanner(MainPage main)
    {
        // Only clones within 1 unit of the centre count. None is found while the carousel slides,
        // and two such clones would make SingleOrDefault throw.
        return main.GetComponentsInChildren<LobbyBannerCell>()
            .SingleOrDefault(cell => cell.name.EndsWith("(Clone)") && Mathf.Abs(cell.transform.localPosition.x) < 1f);
    }
}
