/*
 * Top-level club screen. It waits for ClubManager to load the user's clubs, then shows one of two
 * tab bars: My Club, Chat, Find Club and a small Create button for users with clubs, or Search and
 * Create for users without. Every tab switch goes through SwitchTabs, which destroys the current
 * sub-page and loads a fresh prefab for the new tab from Resources into pageHolder. The page also
 * keeps the My Club and Chat badges in step with pending officer actions and unread messages. It
 * passes new-chat notices on to the chat sub-page when that page is showing the same club.
 */
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;

public class ClubPage : MenuPage
{
    public enum ClubTabs
    {
        MyClub,
        FindClub,
        Chat,
        Search,
        Create,
        NoTab
    }

    [SerializeField] private TabButton chatButton;
    [SerializeField] private TabButton clubButton;
    [SerializeField] private TabButton findClubButton;
    [SerializeField] private TabButton searchButton;
    [SerializeField] private TabButton createButton;
    [SerializeField] private TabButton smallCreateButton;
    [SerializeField] private GameObject noClubTabs;
    [SerializeField] private GameObject hasClubTabs;
    [SerializeField] private GameObject pageHolder;

    [SerializeField] private GameObject MyClubBadge;
    [SerializeField] private Text MyClubBadgeCount;
    [SerializeField] private GameObject ChatBadge;
    [SerializeField] private Text ChatBadgeCount;

    /// <summary>
    /// NoTab means no tab is selected yet, and SwitchTabs skips deselection for it.
    /// </summary>
    ClubTabs selectedTab = ClubTabs.NoTab;

    /// <summary>
    /// Rebuilt in OnGetClubsSuccess and holds only the tabs of the visible bar. Calling SwitchTabs
    /// with a tab outside it throws KeyNotFoundException from the indexer.
    /// </summary>
    Dictionary<ClubTabs, TabButton> tabButtonMapping;

    /// <summary>
    /// The only reference to the sub-page on screen; it is destroyed and replaced on every tab
    /// switch.
    /// </summary>
    GameObject currentSubPage;

    private User user;

    public void Init(User _user)
    {
        user = _user;
        //Get data
        user.ClubManager.DoWhenUserClubsReady((success) => {
            if(success)
            {
                OnGetClubsSuccess();
            }
            else{
                OnGetClubsFail();
            }
        }); 

        BottomTabBar.Init(BottomBarTab.ClubPage);
        UpdateClubsBadge();
    }

    public void OnGetClubsFail()
    {
        UIManager.Instance.OpenInformationPopup("Failed to get things!", "Unable to retreive club data!", true);
    }

    public void OnGetClubsSuccess()
    {
        var userclubs = user.ClubManager.GetUserAffiliatedClubs().Count;
        if (userclubs > 0)
        {
            noClubTabs.SetActive(false);
            hasClubTabs.SetActive(true);
            selectedTab = ClubTabs.Chat; ;
        }
        else
        {
            noClubTabs.SetActive(true);
            hasClubTabs.SetActive(false);
            selectedTab = ClubTabs.Search;
        }
        // A new dictionary on each call, so a change in club count between calls changes which
        // tabs can be reached.
        tabButtonMapping = new Dictionary<ClubTabs, TabButton>();

        if (userclubs > 0)
        {
            tabButtonMapping[ClubTabs.MyClub] = clubButton;
            tabButtonMapping[ClubTabs.Chat] = chatButton;
            tabButtonMapping[ClubTabs.FindClub] = findClubButton;
            tabButtonMapping[ClubTabs.Create] = smallCreateButton;
        }
        else{
            tabButtonMapping[ClubTabs.Search] = searchButton;
            tabButtonMapping[ClubTabs.Create] = createButton;            
        }

        // Clears every highlight; the OnTap call below then selects the default tab.
        foreach (var kvp in tabButtonMapping)
        {
            kvp.Value.SetShowSelected(false);
        }
        if (userclubs > 0)
        {
            OnTapChat();
        }else
        {
            OnTapSearch();
        }
    }

    public void SwitchTabs(ClubTabs newTab)
    {
        // Each tab switch asks ClubManager for a soft refresh of club data.
        user.ClubManager.SoftRefresh();
        if (selectedTab != ClubTabs.NoTab && tabButtonMapping.ContainsKey(selectedTab))
        {
            tabButtonMapping[selectedTab].SetShowSelected(false);
            SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ChangeClubTab);
        }
        selectedTab = newTab;
        tabButtonMapping[selectedTab].SetShowSelected(true);
        // switch page content
        SetupPage();
    }

    public void OnTapMyClub()
    {
        SwitchTabs(ClubTabs.MyClub);
    }

    public void OnTapChat()
    {
        SwitchTabs(ClubTabs.Chat);
    }

    public void OnTapFindClub()
    {
        SwitchTabs(ClubTabs.FindClub);
    }

    public void OnTapSearch()
    {
        SwitchTabs(ClubTabs.Search);
    }

    public void OnTapCreate()
    {
        SwitchTabs(ClubTabs.Create);
    }

    /// <summary>
    /// Destroys the old sub-page first. FindClub and Search load the same ClubSearchPage prefab,
    /// which also receives this page so it can call back. Each case expects Resources.Load to find
    /// the prefab and the prefab to carry the named component.
    /// </summary>
    private void SetupPage()
    {
        if (currentSubPage)
        {
            Destroy(currentSubPage);
        }

        if (selectedTab == ClubTabs.MyClub)
        {
            currentSubPage = Instantiate(Resources.Load("MyClubsPage")) as GameObject;
            currentSubPage.GetComponent<MyClubsPage>().Initialize(user);
        }
        if(selectedTab == ClubTabs.Chat){
            currentSubPage = Instantiate(Resources.Load("ClubChatPage")) as GameObject;
            currentSubPage.GetComponent<ClubChatPage>().Initialize(user);
        }
        if(selectedTab == ClubTabs.FindClub){
            currentSubPage = Instantiate(Resources.Load("ClubSearchPage")) as GameObject;
            currentSubPage.GetComponent<ClubSearchPage>().Initialize(user, this);
        }
        if (selectedTab == ClubTabs.Search)
        {
            currentSubPage = Instantiate(Resources.Load("ClubSearchPage")) as GameObject;
            currentSubPage.GetComponent<ClubSearchPage>().Initialize(user, this);
        }
        if(selectedTab == ClubTabs.Create){
            currentSubPage = Instantiate(Resources.Load("CreateOrEditClubPage")) as GameObject;
            currentSubPage.GetComponent<CreateEditClubPage>().Initialize(user);
        }

        currentSubPage.transform.SetParent(pageHolder.transform, false);
        // After SetParent the sub-page is the last child. Moving it to childCount - 2 puts it just
        // under the previous last child, which keeps drawing on top.
        currentSubPage.transform.SetSiblingIndex(pageHolder.transform.childCount - 2);
    }

    public void OnSettingsButton()
    {
        UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
        SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
        var page = UIManager.Instance.ShowPage(MenuPages.ProfilePage, false).GetComponent<ProfilePage>();
        page.Open(GameManager.Instance.userData.User);
    }

    public void GotNewChatMessages(string clubid, int unreadCount)
    {
        // A reload happens only when the sub-page is a chat page for the club that got messages;
        // unreadCount is not read.
        var chatpage = currentSubPage.GetComponent<ClubChatPage>();
        if(chatpage != null && chatpage.activeClub.ClubId == clubid)
        {
            chatpage.GetNewerMessagesForActiveClub();
        }
    }

    public void UpdateClubsBadge()
    {
        int reqcount = GameManager.Instance.userData.User.ClubManager.GetTotalPendingOfficerActions();
        int msgcount = GameManager.Instance.userData.User.ChatManager.GetUnreadCountForAllClubs();

        // The null checks let the page work with prefabs that leave out any of the badge objects.
        if (MyClubBadge != null)
        {
            MyClubBadge.SetActive(reqcount > 0);
        }
        if (MyClubBadgeCount != null)
        {
            MyClubBadgeCount.text = reqcount.ToString();
        }
        if (ChatBadge != null)
        {
            ChatBadge.SetActive(msgcount > 0);
        }
        if (ChatBadgeCount != null)
        {
            ChatBadgeCount.text = msgcount.ToString();
        }

        // The club switcher inside the sub-page has badges of its own, so it is refreshed too when
        // it is present.
        if (currentSubPage)
        {
            var widget = currentSubPage.GetComponentInChildren<ActiveClubWidget>();
            if (widget)
            {
                widget.UpdateClubsBadge();
            }
        }
    }
}
