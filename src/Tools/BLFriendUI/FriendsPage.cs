/*
 * Builds a friends menu page with a matchmaking row of suggested opponents, an all-friends group,
 * an online-now group, and a separate search view. Show rebuilds the groups through CreateUI.
 * CreateUI destroys the old cells, fills the matchmaking row with loading placeholders, builds the
 * two friend groups, and then requests the matchmaking queue. The queue's success callback
 * replaces the placeholders with up to 15 ranked games. The three element lists own the
 * instantiated cells, so later name, online-status and refresh calls can find, re-initialise or
 * destroy them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class FriendsPage : MenuPage {
    [SerializeField]
    private InputField searchField;

    [Header("Friends Categories Containers")]
    [SerializeField]
    private GameObject friendsScrollView;
    [SerializeField]
    private GameObject playSomeoneNewLabelGo;
    [SerializeField]
    private GameObject playSomeoneNewContainerGo;
    [SerializeField]
    private GameObject playSomeoneNewContentGo;
    [SerializeField]
    private GameObject newAndActiveLabelGo;
    [SerializeField]
    private GameObject newAndActiveLabelContainerGo;
    [SerializeField]
    private GameObject onlineNowLabelGo;
    [SerializeField]
    private GameObject onlineNowContainerGo;
    [SerializeField]
    private GameObject activelyPlayingLabelGo;
    [SerializeField]
    private GameObject activelyPlayingContainerGo;
    [SerializeField]
    private GameObject allFriendsLabelGo;
    [SerializeField]
    private GameObject allFriendsContainerGo;
    [SerializeField]
    private UIFriendElement friendElemPref;
    [SerializeField]
    private UIFriendElement lastFriendElemPref;
    [SerializeField]
    private UIFriendElement newFriendElemPref;

    /// <summary>
    /// Each list holds the cells instantiated into the matching container; Clear and
    /// CreateMatchakingElement destroy cells only through these lists.
    /// </summary>
    private List<UIFriendElement> playNewContainer = new List<UIFriendElement>();
    private List<UIFriendElement> onlineContainer = new List<UIFriendElement>();
    private List<UIFriendElement> allContainer = new List<UIFriendElement>();

    [SerializeField]
    private GameObject searchScrollView;
    [SerializeField]
    private GameObject searchContainer;
    [SerializeField]
    private Sprite closeSprite;
    [SerializeField]
    private Sprite searchSprite;
    [SerializeField]
    private GameObject searchButton;
    [SerializeField]
    private GameObject closeSearchButton;
    [SerializeField]
    private Text friendCount;
    [SerializeField]
    private GameObject fbButton;

    /// <summary>
    /// Search result cells, destroyed and rebuilt on every change of the search text.
    /// </summary>
    private List<GameObject> searchObjsContainer = new List<GameObject>();

    public override void Show()
    {
        CreateUI();
        base.Show();

        BottomTabBar.Init(BottomBarTab.FriendsPage);

        // The Facebook friend ids are added when this callback arrives, after the groups above
        // were already built, so nothing here rebuilds the page for them.
        FBManager.Instance.GetUserIdsOfFriends((List<string> result) => {
            GameManager.Instance.userData.User.AddFriends(result);
        });

        // The connect button is shown only while Facebook is not connected.
        fbButton.SetActive(! FBManager.Instance.IsConnected());
    }

    public override void Hide()
    {
        base.Hide();
    }

    public void OnSearchFriendButton()
    {
    }

    public void OnInviteButton()
    {
        User userRef = GameManager.Instance.userData.User;
        AnalyticsManager.Instance.TrackInviteTapped(userRef);

        // The design template's "{name}" placeholder is filled with the current user's name.
        UIManager.Instance.OpenInformationPopup(GameManager.Instance.designInformation.InviteTitle, GameManager.Instance.designInformation.InviteTemplate.Replace("{name}", userRef.UserName));
    }

    public void CreateUI()
    {
        Clear();

        // An empty game list leaves the matchmaking row holding five loading placeholders until
        // the queue download returns.
        CreateMatchakingElement(new List<MatchMakingGame>(), newFriendElemPref, playSomeoneNewLabelGo, playSomeoneNewContentGo, false, playNewContainer);

        GameManager.Instance.userData.RemoveStaleFriends();

        // The all-friends group is built with lastGroup true, so it never uses the alternate
        // last-cell prefab. The online group gets lastGroup false whenever the all-friends list
        // was non-empty, and only then does its final cell use lastFriendElemPref.
        bool lastGroup = true;
        bool hasAllFriends = CreateAllFriends(lastGroup);

        lastGroup = lastGroup && !hasAllFriends;

        CreateOnlineFriends(lastGroup);

        // Started last; the ranked games arrive later through OnGetSmartmatchQueueSuccess, or
        // through OnGetUsersFailed, which does nothing.
        CreateSmartmatchQueue();
    }

    void CreateSmartmatchQueue() {
        GameManager.Instance.saveStateManager.DownloadMatchmakingQueue(OnGetSmartmatchQueueSuccess, OnGetUsersFailed);
    }

    public void OnGetSmartmatchQueueSuccess(string gameListStr)
    {
        SimpleJSON.JSONObject gameListJson = string.IsNullOrEmpty(gameListStr) ? new SimpleJSON.JSONObject() : SimpleJSON.JSONNode.Parse(gameListStr) as SimpleJSON.JSONObject;

        User userRef = GameManager.Instance.userData.User;

        // Keyed by the opponent's userId so each opponent appears once. For example, two viable
        // games from one user ranked 3 and 7 leave only the rank-7 game.
        Dictionary<string, MatchMakingGame> gameMap = new Dictionary<string, MatchMakingGame>();

        foreach (KeyValuePair<string, SimpleJSON.JSONNode> kvp in gameListJson) {
            MatchMakingGame game = new MatchMakingGame(kvp.Key, kvp.Value.AsObject);

            if (!game.isViable(userRef)) { continue; }

            if (!gameMap.ContainsKey(game.userId) || gameMap[game.userId].rank(userRef) < game.rank(userRef)) {
                gameMap[game.userId] = game; //don't leave duplicates
            }
        }

        List<MatchMakingGame> gamesList = new List<MatchMakingGame>();

        foreach (KeyValuePair<string, MatchMakingGame> kvp in gameMap) {
            gamesList.Add(kvp.Value);
        }

        // Comparing rhs to lhs gives a descending sort, so the highest rank comes first.
        gamesList.Sort((MatchMakingGame lhs, MatchMakingGame rhs)=>{
            return rhs.rank(userRef).CompareTo(lhs.rank(userRef));
        });

        // Keeps the 15 best-ranked games; with 20 games, indices 15 to 19 are removed.
        if (gamesList.Count > 15) {
            gamesList.RemoveRange(15, gamesList.Count-15);
        }

        foreach (MatchMakingGame game in gamesList) {
            // UpdateOnlineStatus later matches matchmaking cells by this same game userId.
            GameManager.Instance.userData.RegisterForOnlineStatusCallbacks(game.userId);
        }

        // The second call destroys the placeholder cells before adding the games, and pads with
        // loading cells if there are fewer than five games.
        CreateMatchakingElement(gamesList, newFriendElemPref, playSomeoneNewLabelGo, playSomeoneNewContentGo, false, playNewContainer);
    }

    /// <summary>
    /// On failure the loading placeholders stay in the matchmaking row.
    /// </summary>
    void OnGetUsersFailed(string fail)
    {

    }

    private bool CreateAllFriends(bool lastGroup)
    {
        List<UserFriend> friendList = GameManager.Instance.userData.GetAllFriends();

        CreateFriendsElem(friendList, friendElemPref, lastFriendElemPref, allFriendsLabelGo, allFriendsContainerGo, lastGroup, allContainer);

        friendCount.text = friendList.Count.ToString();

        // True whenever the source list is non-empty, even if CreateFriendsElem skipped every
        // friend as inactive.
        return friendList.Count > 0;
    }

    private bool CreateOnlineFriends(bool lastGroup)
    {
        List<UserFriend> friendList = GameManager.Instance.userData.GetOnlineFriends();

        CreateFriendsElem(friendList, friendElemPref, lastFriendElemPref, onlineNowLabelGo, onlineNowContainerGo, lastGroup, onlineContainer);

        return friendList.Count > 0;
    }

    private void CreateFriendsElem(List<UserFriend> friendList, UIFriendElement pref, UIFriendElement lastPref, GameObject label, GameObject cont, bool lastGroup, List<UIFriendElement> list)
    {
        bool created = false;

        for (int i = 0; i < friendList.Count; ++i)
        {
            UserFriend currentFriend = friendList[i];

            // A friend offline for more than three weeks is hidden unless they are a Facebook
            // friend.
            if (currentFriend.TimeSinceOnline() > 3*SimpleTime.MillisecondsPerWeek && !GameManager.Instance.userData.userDetails.IsFbFriend(currentFriend.userId)) {
                continue;
            }

            // lastPref is chosen only for the final entry of the source list, and only when
            // lastGroup is false. If that final friend is filtered out above, no cell uses
            // lastPref.
            UIFriendElement go = i == friendList.Count - 1 && !lastGroup ? Instantiate(lastPref) : Instantiate(pref);
            go.InitUIFriendElem(currentFriend);
            go.gameObject.transform.SetParent(cont.transform, false);
            list.Add(go);
            created = true;
        }

        // The label and container are hidden when no cell was created.
        label.SetActive(created);
        cont.SetActive(created);
    }

    private void CreateMatchakingElement(List<MatchMakingGame> gamesList, UIFriendElement prefab, GameObject label, GameObject cont, bool lastGroup, List<UIFriendElement> list)
    {
        // Destroying this list's previous cells first lets the method run twice per rebuild
        // (placeholders, then results) without leaving duplicates.
        for (int i = 0; i < list.Count; ++i)
        {
            Destroy(list[i].gameObject);
        }
        list.Clear();

        label.SetActive(true);
        cont.SetActive(true);

        for (int i = 0; i < gamesList.Count; ++i)
        {
            MatchMakingGame currentGame = gamesList[i];

            UIFriendElement go = Instantiate(prefab);
            go.InitUIFriendElem(currentGame);
            go.gameObject.transform.SetParent(cont.transform, false);
            list.Add(go);
        }

        //filler hack
        for (int i = list.Count; i < 5; ++i)
        {
            UIFriendElement go = Instantiate(prefab);
            go.InitLoadingMessage();
            go.gameObject.transform.SetParent(cont.transform, false);
            list.Add(go);
        }
    }

    /// <summary>
    /// Destroys the cells of all three groups but not the search results.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < playNewContainer.Count; ++i)
        {
            Destroy(playNewContainer[i].gameObject);
        }

        for (int i = 0; i < allContainer.Count; ++i)
        {
            Destroy(allContainer[i].gameObject);
        }

        for (int i = 0; i < onlineContainer.Count; ++i)
        {
            Destroy(onlineContainer[i].gameObject);
        }

        playNewContainer.Clear();
        allContainer.Clear();
        onlineContainer.Clear();
    }

    private void Update()
    {
        if (searchField.isFocused)
        {
            // The activeInHierarchy check makes the switch into search mode happen once when the
            // field gains focus, not on every frame.
            if (friendsScrollView.activeInHierarchy)
            {
                searchScrollView.SetActive(true);
                friendsScrollView.SetActive(false);
                searchButton.SetActive(false);
                closeSearchButton.SetActive(true);
            }
        }
    }

    public void OnInputValueChanged()
    {
        ClearSearchElemes();

        string val = searchField.text.ToLower();
        List<UserFriend> friendsSorted = GameManager.Instance.userData.GetFriendsByName(val);

        for (int i = 0; i < friendsSorted.Count; ++i)
        {
            UIFriendElement go = Instantiate(friendElemPref);
            go.InitUIFriendElem(friendsSorted[i]);
            go.gameObject.transform.SetParent(searchContainer.transform, false);
            // Each new cell is moved to the top, so the cells appear in reverse of friendsSorted's
            // order.
            go.gameObject.transform.SetAsFirstSibling();
            searchObjsContainer.Add(go.gameObject);
        }
    }

    private void ClearSearchElemes()
    {
        foreach (GameObject cell in searchObjsContainer)
        {
            Destroy(cell);
        }

        searchObjsContainer.Clear();
    }

    public void CreateNewGame()
    {
        UIManager.Instance.ShowPage(MenuPages.MainPage);
        // The create-game action runs only if MainPage is active after the page switch.
        UIManager.Instance.DoIfActive<MainPage>((page)=>{page.OnCreateGameButton();});
    }

    public void OnCloseSearch()
    {
        searchButton.SetActive(true);
        closeSearchButton.SetActive(false);
        searchField.text = string.Empty;
        searchScrollView.SetActive(false);
        friendsScrollView.SetActive(true);
    }

    public void OnSettingsButton()
    {
        UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
        SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
        UIManager.Instance.ShowPage(MenuPages.ProfilePage).GetComponent<ProfilePage>().Open(GameManager.Instance.userData.User);
    }

    public void OnConnectFacebookButton()
    {
        FBManager.Instance.ConnectOrReconnectHelper(OnFBLoginComplete);
    }

    void OnFBLoginComplete()
    {
        UIManager.Instance.ReShowPage(MenuPages.FriendsPage);
    }

    public void UpdateFriendsNames()
    {
        foreach (UIFriendElement elem in playNewContainer)
        {
            elem.UpdateFriendsName();
        }

        foreach (UIFriendElement elem in onlineContainer)
        {
            elem.UpdateFriendsName();
        }

        foreach (UIFriendElement elem in allContainer)
        {
            elem.UpdateFriendsName();
        }
    }

    /// <summary>
    /// Only matchmaking cells are updated; cells with a null gameRef are skipped.
    /// </summary>
    public void UpdateOnlineStatus(string userId, bool onlineStatus)
    {
        foreach (UIFriendElement elem in playNewContainer)
        {
            if (elem.gameRef != null && elem.gameRef.userId == userId)
            {
                elem.SetOnlineStatus(onlineStatus);
            }
        }
    }

    public void RefreshFriendUI(UserFriend friend)
    {
        // A friend new to the page (found by the Facebook friends search after the page was made) has no cell yet
        if (!allContainer.Exists(elem => elem.friendRef.userId == friend.userId))
        {
            CreateUI();
            return;
        }

        // The online group is reconciled with friend.onlineStatus. A friend who went offline loses
        // their online cell, a newly online friend gains one, and an existing online cell is
        // re-initialised.
        UIFriendElement friendElemToMove = null;
        bool exsitIsOnlineGroup = false;
        bool isOnline = friend.onlineStatus;

        foreach (UIFriendElement elem in allContainer)
        {
            if (elem.friendRef.userId != friend.userId)
            {
                continue;
            }

            // Every all-friends cell for this user is re-initialised with the new data.
            elem.InitUIFriendElem(friend);
        }

        foreach (UIFriendElement elem in onlineContainer)
        {
            if (elem.friendRef.userId != friend.userId)
            {
                continue;
            }

            exsitIsOnlineGroup = true;
            if (!isOnline)
            {
                friendElemToMove = elem;
            }
            else
            {
                elem.InitUIFriendElem(friend);
            }
        }

        if (friendElemToMove != null)
        {
            onlineContainer.Remove(friendElemToMove);

            // Measured before Destroy because the removed cell's position decides whether the
            // last-position cell must be rebuilt.
            bool lastElement =
                    friendElemToMove.gameObject.transform.GetSiblingIndex() ==
                    friendElemToMove.gameObject.transform.parent.childCount - 1;

            Destroy(friendElemToMove.gameObject);
            if (onlineContainer.Count == 0)
            {
                onlineNowLabelGo.gameObject.SetActive(false);
                onlineNowContainerGo.gameObject.SetActive(false);
            }
            else if (lastElement)
            {
                // Unity defers Destroy to the end of the frame, so the removed cell is still the
                // container's final child here. For example, with 4 cells and the last removed,
                // Count is 3 and GetChild(2) is the new last real cell.
                UIFriendElement lastChild =
                    onlineContainer[0].transform.parent.GetChild(onlineContainer.Count - 1)
                    .gameObject.GetComponent<UIFriendElement>();

                // The new last cell is rebuilt from lastFriendElemPref for the same friend, and
                // the old cell for that friend is destroyed.
                UIFriendElement newLastChild = Instantiate(lastFriendElemPref);
                newLastChild.InitUIFriendElem(lastChild.friendRef);
                newLastChild.gameObject.transform.SetParent(onlineNowContainerGo.transform, false);
                newLastChild.gameObject.transform.SetAsLastSibling();

                onlineContainer.Add(newLastChild);
                onlineContainer.Remove(lastChild);
                Destroy(lastChild.gameObject);
            }
        }
        if (!exsitIsOnlineGroup && isOnline)
        {
            // A newly online friend is placed at the top. Into an empty group it is also the only
            // and last cell, so it uses lastFriendElemPref.
            UIFriendElement go = Instantiate(onlineContainer.Count == 0 ?
                        lastFriendElemPref : friendElemPref);
            go.InitUIFriendElem(friend);
            go.gameObject.transform.SetParent(onlineNowContainerGo.transform, false);
            go.gameObject.transform.SetAsFirstSibling();
            onlineContainer.Add(go);
            // The label and container are re-shown in case the group was hidden when it last
            // became empty.
            onlineNowLabelGo.gameObject.SetActive(true);
            onlineNowContainerGo.gameObject.SetActive(true);
        }
    }
}
