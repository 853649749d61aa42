/*
 * Drives the menus through GameRun sessions and checks UIManager's active page and popups, the
 * user model, and the saved user and database JSON. The tab-bar test and the rename test each use
 * two sessions on one data folder: the first start differs from later ones, and saved names must
 * survive a restart. Page changes are awaited with UntilPage, or with Until on the active page
 * type, before the next action.
 */
using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine.UI;
using Xunit;

// The menus: the bottom tab bar's pages (and the missions' lock), the profile page's sound setting and rename, the
// in-game options' feedback.
public class MenuTests
{
    /// <summary>
    /// The bar is read from whichever page is active at the time, so after a page change it is the
    /// new page's bar.
    /// </summary>
    static UIBottomTabBar TabBar { get { return UIManager.Instance.GetActivePage().BottomTabBar; } }

    [Fact]
    public void TheMissionsTabIsLockedOnTheFirstStartAndTheTabBarOpensEachPageOnTheNext()
    {
        string data;
        using (GameRun run = new GameRun())
        {
            // The user is made without a champ level: the missions stay locked
            run.SignUpAsGuest();
            data = run.Data;
            // On the first start, the missions tap keeps the main page and raises the lock
            // information popup.
            run.Do(() => TabBar.OnObjectivesButton());
            Assert.Equal(MenuPages.MainPage, UIManager.Instance.ActivePageType);
            Assert.Contains(run.Popup<InformationPopup>(MenuPopups.InformationPopup).GetComponentsInChildren<Text>(),
                text => text.text == "The Missions feature will unlock when you get a Champ to level 1");
        }
        using (GameRun run = new GameRun(data))
        {
            // The missions, unlocked since the starter champ has level 1, welcome the player on the main page
            run.WelcomedBack();

            // Each entry holds a tab action, the page it must open, and the name of the tab child
            // that must then be shown. The list ends on the games tab, back at the main page.
            var tabs = new (Action tap, MenuPages page, string tab)[]
            {
                (() => TabBar.OnShopButton(), MenuPages.ShopPage, "ShopPage"),
                (() => TabBar.OnObjectivesButton(), MenuPages.ObjectiveListPage, "MissionsPage"),
                (() => TabBar.OnFriendsButton(), MenuPages.FriendsPage, "FriendsPage"),
                (() => TabBar.OnClubButton(), MenuPages.ClubPage, "ClubPage"),
                (() => TabBar.OnGamesButton(), MenuPages.MainPage, "MainPage"),
            };
            foreach (var (tap, page, tab) in tabs)
            {
                run.Do(tap);
                // Both the page type and a finished transition are awaited, because TabBar reads
                // the active page.
                run.Until(() => UIManager.Instance.ActivePageType == page && UIManager.Instance.GetActivePage().IsTransitionInFinished, "page " + page);
                Assert.True(TabBar.transform.Find(tab).gameObject.activeSelf, tab + " tab shown");
            }
            // On this start the missions tab opened its page without the lock popup.
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.InformationPopup));
        }
    }

    [Fact]
    public void TheProfilePageTurnsSoundEffectsOffAndSavesIt()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // A new guest's sound setting is saved as the string "true".
            Assert.Equal("true", run.SavedUser()["Preferences"]["SoundEffects"].Value);

            run.Do(() => run.Page<MainPage>().OnSettingsButton());
            run.UntilPage(MenuPages.ProfilePage);
            // One toggle turns sound effects off, both in the model and, once saved, in the JSON.
            run.Do(() => run.Page<ProfilePage>().OnSoundEffectsToggled());

            Assert.False(GameRun.User.Preferences.soundPrefEffects);
            run.Until(() => run.SavedUser()["Preferences"]["SoundEffects"].Value == "false", "the setting saved");
            run.Do(() => run.Page<ProfilePage>().Close());
            run.UntilPage(MenuPages.MainPage);
        }
    }

    [Fact]
    public void TheProfilePageRenamesThePlayerAndAnswersANameInUseWithAFreeOne()
    {
        string data, userName, displayName;
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            data = run.Data;
            run.Do(() => run.Page<MainPage>().OnSettingsButton());
            run.UntilPage(MenuPages.ProfilePage);
            ProfilePage profile = run.Page<ProfilePage>();
            string Label(string text) => profile.transform.Find(text).GetComponent<Text>().text;
            void Rename(string name) => run.Do(() => { profile.transform.Find("usernameField").GetComponent<InputField>().text = name; profile.OnChangeUserName(); });

            Rename("Al");
            // "Al" has two characters, below the minimum of three, so the name is unchanged and a
            // status message shows.
            Assert.Equal("Username must be between 3 and 16 characters.", Label("statusLabel"));
            Rename("Scribe");
            Assert.Equal("Scribe", Label("nameText"));
            // Now in use (theirs): a free name is offered, and taken
            Rename("Scribe");
            string offer = Label("statusLabel");
            Assert.Matches("^Username already in use, how about scribe[0-9]+\\?$", offer);
            Assert.True(profile.transform.Find("acceptSuggestionButton").gameObject.activeSelf);
            // The suggested user name is cut from the message. The display name is the same name
            // with an uppercase first letter, for example scribe12 becoming Scribe12.
            userName = offer.Substring("Username already in use, how about ".Length).TrimEnd('?');
            displayName = "S" + userName.Substring(1);
            run.Do(() => profile.AcceptSuggestedSuffix());

            Assert.Equal(displayName, Label("nameText"));
            Assert.Equal((userName, displayName), (GameRun.User.UserName, GameRun.User.DisplayName));
            // The account's entry under "users" in the database file must carry both names.
            JSONNode account = JSON.Parse(File.ReadAllText(Path.Combine(data, "firebase-database.json")))["users"][GameRun.User.UserId];
            Assert.Equal((userName, displayName), (account["userName"].Value, account["displayName"].Value));
        }
        using (GameRun run = new GameRun(data))
        {
            // A new session on the same data restores both names.
            run.UntilPage(MenuPages.MainPage);
            Assert.Equal((userName, displayName), (GameRun.User.UserName, GameRun.User.DisplayName));
        }
    }

    [Fact]
    public void FeedbackFromTheGamesOptionsIsSentWithThePlayerAndTheGame()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            Game game = run.StartSmartMatch();
            run.Do(() => run.Page<InGamePage>().OnOptionsButton());
            run.Do(() => run.Popup<OptionsPopup>(MenuPopups.OptionsPopup).OnFeedbackButton());
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.OptionsPopup));
            FeedbackPopup feedback = run.Popup<FeedbackPopup>(MenuPopups.FeedbackPopup);
            run.Do(() =>
            {
                feedback.transform.Find("feedbackField").GetComponent<InputField>().text = "More bonus squares, please";
                feedback.transform.Find("emailField").GetComponent<InputField>().text = "ws@example.com";
                feedback.OnSend();
            });

            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.FeedbackPopup));
            // Exactly one feedback entry must exist in the database file.
            JSONNode sent = SocialTests.Children(JSON.Parse(File.ReadAllText(Path.Combine(run.Data, "firebase-database.json")))["local"]["Feedback"]).Single();
            // The expected values pair up, in order, with the field names listed below.
            Assert.Equal(new[] { GameRun.User.UserId, "wordsmith", "ws@example.com", "More bonus squares, please", game.GameId },
                new[] { "UserId", "UserName", "Email", "Feedback", "GameId" }.Select(field => sent[field].Value));
        }
    }
}
