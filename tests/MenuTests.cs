using System;
using UnityEngine.UI;
using Xunit;

// The menus: the bottom tab bar's pages (and the missions' lock), the profile page's sound setting.
public class MenuTests
{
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
            run.Do(() => TabBar.OnObjectivesButton());
            Assert.Equal(MenuPages.MainPage, UIManager.Instance.ActivePageType);
            Assert.Contains(run.Popup<InformationPopup>(MenuPopups.InformationPopup).GetComponentsInChildren<Text>(),
                text => text.text == "The Missions feature will unlock when you get a Champ to level 1");
        }
        using (GameRun run = new GameRun(data))
        {
            // The missions, unlocked since the starter champ has level 1, welcome the player on the main page
            run.WelcomedBack();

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
                run.Until(() => UIManager.Instance.ActivePageType == page && UIManager.Instance.GetActivePage().IsTransitionInFinished, "page " + page);
                Assert.True(TabBar.transform.Find(tab).gameObject.activeSelf, tab + " tab shown");
            }
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.InformationPopup));
        }
    }

    [Fact]
    public void TheProfilePageTurnsSoundEffectsOffAndSavesIt()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            Assert.Equal("true", run.SavedUser()["Preferences"]["SoundEffects"].Value);

            run.Do(() => run.Page<MainPage>().OnSettingsButton());
            run.UntilPage(MenuPages.ProfilePage);
            run.Do(() => run.Page<ProfilePage>().OnSoundEffectsToggled());

            Assert.False(GameRun.User.Preferences.soundPrefEffects);
            run.Until(() => run.SavedUser()["Preferences"]["SoundEffects"].Value == "false", "the setting saved");
            run.Do(() => run.Page<ProfilePage>().Close());
            run.UntilPage(MenuPages.MainPage);
        }
    }
}
