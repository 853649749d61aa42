/*
 * Runs the single screen-level UI for the scene: it swaps one full-screen menu page at a time,
 * stacks keyed popups on an overlay, and queues toasts in two containers. Pages and popups come
 * from inspector references or from Resources prefabs whose names are indexed by the MenuPages and
 * MenuPopups enum values, and page switches and popups are animated through PageTransitionManager.
 * The activePage/activePageType pair and the activePopups dictionary are the shared state that
 * DoIfActive, currency updates, level-up modals and doober routing all read. ConformToScreenSpace
 * converts the canvas to world space sized to the screen and insets content by the device safe
 * area. During the first load the main cameras stay hidden until a page or popup reveals them and
 * unloads the loading scene.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Functions;
using MoreMountains.NiceVibrations;
using Random = UnityEngine.Random;
using UnityEngine.Networking;
using GooglePlayGames;
using UnityEngine.SceneManagement;
using Firebase.Analytics;
using Facebook.Unity;

public class UIManager : MonoBehaviour
{
    // PAGES
    [SerializeField] Camera uiCamera;
    [SerializeField] Canvas canvas;
    [SerializeField] GameObject uiContainer;
    [SerializeField] GameObject toastsController;
    [SerializeField] GameObject bottomUpToastsContainer;
    [SerializeField] GameObject topDownToastsContainer;
    [SerializeField] GameObject offlineContainer;

    [SerializeField] MenuPage tutorialPage;
    /// <summary>
    /// Indexed by (int)MenuPages; a non-null entry here is instantiated directly and wins over the
    /// Resources name in menuPagesNames at the same index.
    /// </summary>
    [SerializeField] List<MenuPage> menuPages;
    /// <summary>
    /// Prefab names under Resources/Prefabs/UIPrefabs, one per MenuPages value in enum order; an
    /// empty entry makes loading that page log an error and yield null.
    /// </summary>
    [SerializeField] List<string> menuPagesNames;
    /// <summary>
    /// Same layout as menuPagesNames but for MenuPopups, read by ShowPopup with (int)popupType as
    /// the index.
    /// </summary>
    [SerializeField] List<string> menuPopupsNames;

    [SerializeField] UIObjectivesProgressToast uiObjectiveToastsPrefab;
    [SerializeField] ChatMessageToast chatMessageToastsPrefab;
    [SerializeField] ChatMessageToast chatMessageStackableToastsPrefab;
    [SerializeField] UserOnlineToast userOnlineToast;
    [SerializeField] UserOnlineToast userOnlineStackableToast;
    [SerializeField] MoveMessageToast moveMessageToastsPrefab;
    [SerializeField] MoveMessageToast moveMessageStackableToastsPrefab;

    /// <summary>
    /// Floating currency bar used when the active page has no UITopBar of its own; it is hidden
    /// after Start and slid in and out on demand.
    /// </summary>
    [SerializeField] UITopBar topBarDropdown;

    [SerializeField] GameObject OverlayContainer;
    [SerializeField] Canvas OverlayCanvas;

    [SerializeField] GameObject safeAreaContainer;
    [SerializeField] GameObject safeAreaTopBar;
    [SerializeField] GameObject safeAreaBottomBar;

    [SerializeField] CanvasScaler newStyle;

    public Image FrameRateIndicator;

    // MENU PAGES
    [Header("MenuPages")] MenuPage activePage = null;
    /// <summary>
    /// Enum value of activePage, compared by IsPageActive and every DoIfActive overload to decide
    /// whether the page matches.
    /// </summary>
    MenuPages activePageType;
    [SerializeField] PageTransitionManager transitionManager;

    public Text FrameRate;

    public DooberLayer DooberLayer;
    public FrameRateManager FrameRateManager = new FrameRateManager();

    [HideInInspector] public MenuPages currentPageId;
    [HideInInspector] public MenuPage currentPage;

    /// <summary>
    /// Every tracked toast in both containers; created lazily, so the methods that touch it check
    /// for null first.
    /// </summary>
    List<GameObject> toasts;
    /// <summary>
    /// Top-down toasts only, oldest first; the last entry is the newest and is the one kept in the
    /// full, non-stackable style.
    /// </summary>
    List<GameObject> topDownToasts = new List<GameObject>();
    /// <summary>
    /// Message ids already shown as toasts, so the same message is not toasted twice; adding a
    /// duplicate id leaves the set unchanged.
    /// </summary>
    HashSet<string> SeenMessageIds = new HashSet<string>();

    /// <summary>
    /// True between HideForLoadingScreen and RevealAndUnloadLoadingScene; while set, showing a page
    /// or popup can end the loading screen.
    /// </summary>
    bool isDoingInitialLoad = false;
    /// <summary>
    /// Counts frames so the network reachability check in Update runs only every 32nd frame.
    /// </summary>
    int frameNum = 0;
    /// <summary>
    /// Last targetFrameRate the indicator was colored for; its starting value differs from -1 and
    /// from any positive target, so the first visible Update always paints the indicator.
    /// </summary>
    int lastTargetFrameRate = -100;

    /// <summary>
    /// Champ level-ups waiting to be shown, oldest first; filled when the active page refuses the
    /// modal and drained one at a time by TryShowPendingLevelup.
    /// </summary>
    [Header("MenuPopups")] List<Tuple<Champ, int>> pendingLevelUps = new List<Tuple<Champ, int>>();
    /// <summary>
    /// At most one live popup per MenuPopups value; an entry is added when a popup opens and
    /// removed as soon as its close animation starts.
    /// </summary>
    Dictionary<MenuPopups, GameObject> activePopups = new Dictionary<MenuPopups, GameObject>();
    
    /// <summary>
    /// Cameras disabled by HideForLoadingScreen, kept so RevealAndUnloadLoadingScene can switch the
    /// same ones back on.
    /// </summary>
    List<Camera> mainSceneCams = new List<Camera>();

    /// <summary>
    /// Screen.safeArea in pixels as captured by the last ConformToScreenSpace run.
    /// </summary>
    public Rect safeArea { get; private set; }

    /// <summary>
    /// Set by the first Awake; later instances do not replace it.
    /// </summary>
    public static UIManager Instance { get; private set; }

    public Camera GetUiCamera()
    {
        return uiCamera;
    }

    public MenuPages ActivePageType
    {
        get
        {
            return activePageType;
        }
    }


    /// <summary>
    /// Resolves every configured page and popup name against Resources and logs the names that load
    /// nothing; it only reports and changes no state.
    /// </summary>
    void CheckPrefabs()
    {
        foreach(String name in menuPagesNames)
        {
            var path = "Prefabs/UIPrefabs/" + name;
            var prefab = Resources.Load<GameObject>(path);
            if(prefab == null)
            {
                BLLogger.LogError("unknown menu page:" + name);
            }
        }
        foreach (String name in menuPopupsNames)
        {
            var path = "Prefabs/UIPrefabs/" + name;
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                BLLogger.LogError("unknown popup:" + name);
            }
        }

    }
    /// <summary>
    /// Chooses the page source by enum index: the inspector reference in menuPages first, then the
    /// Resources prefab named in menuPagesNames, so both lists must follow the MenuPages order. The
    /// instance is created unparented; GetAndMakeActive attaches it.
    /// </summary>
    MenuPage loadMenuPageInternal(MenuPages pageType)
    {
        if ((int)pageType < menuPages.Count && menuPages[(int)pageType] != null)
        {
            var prefab = menuPages[(int)pageType];
            return Instantiate(prefab);
        }
        if (string.IsNullOrEmpty(menuPagesNames[(int)pageType]))
        {
            BLLogger.LogError("No prefab set for Menu Page: " + pageType + " (" + (int)pageType + ")");
            return null;
        }
        var path = "Prefabs/UIPrefabs/" + menuPagesNames[(int)pageType];
        var page = Resources.Load<GameObject>(path);
        return Instantiate(page).GetComponent<MenuPage>();
    }
    /// <summary>
    /// Loads a new page only when the type differs from the active one or forceReshow is set;
    /// otherwise the existing page is returned as is, so requesting the current page again does not
    /// rebuild it.
    /// </summary>
    MenuPage GetAndMakeActive(MenuPages pageType, bool forceReshow=false)
    { 
        if (pageType != activePageType || forceReshow)
        {
            MenuPage pageData = loadMenuPageInternal(pageType);
            GetAndMakeActive(pageType, pageData);
        }
        return activePage;
    }
    /// <summary>
    /// Swaps in newPage as the active page. The new page goes to sibling index 1 when an old page
    /// exists and index 0 otherwise, and the transition manager receives both pages; with no
    /// previous page the new one is told its transition in has finished straight away.
    /// </summary>
    MenuPage GetAndMakeActive(MenuPages newPageType, MenuPage newPage)
    {
        MenuPage oldPage = activePage;
        MenuPages oldPageType = activePageType;
        activePage = newPage;

        activePage.transform.SetParent(uiContainer.transform, false);
        activePage.gameObject.transform.SetSiblingIndex(oldPage != null ? 1 : 0);

        activePageType = newPageType;
        // Clears the safe-area backdrop and this object's own Image and whitens the board camera
        // background on every switch, so a look set up for one page does not carry into the next.
        safeAreaContainer.GetComponent<Image>().sprite = null;
        safeAreaContainer.GetComponent<Image>().enabled = false;
        GetComponent<Image>().enabled = false;
        GameManager.Instance.boardVisualCreation.BoardCamera.boardCam.backgroundColor = Color.white;
        if (oldPage)
        {
            transitionManager.AnimateTransition(oldPageType, activePageType, oldPage, activePage);
        }
        else
        {
            activePage.TransitionInIsFinished();
        }
        return activePage;
    }
    /// <summary>
    /// Public entry for switching pages: ends the initial loading screen if needed, makes the page
    /// active, calls its Show, plays the page sound and then offers any queued champ level-up to
    /// the new page.
    /// </summary>
    public MenuPage ShowPage(MenuPages pageType, bool forceReshow=false)
    {
        // During the initial load every page ends the loading screen, except MainPage while the
        // user's initial list is not yet created; in that case the loading screen stays until a
        // later page or popup reveals the scene.
        if (isDoingInitialLoad && (pageType != MenuPages.MainPage || GameManager.Instance.userData.InitialListIsCreated))
        {
            RevealAndUnloadLoadingScene();
        }

        MenuPage page = GetAndMakeActive(pageType, forceReshow);
        page.Show();

        SoundManager.PlaySoundForTrigger(SoundEffectTrigger.PageShow);
        // Runs after Show so the new page's CanShowLevelupModal decides whether a queued level-up
        // appears now.
        TryShowPendingLevelup();
        return page;
    }
    /// <summary>
    /// Switching back to ScreenSpaceCamera lets ConformToScreenSpace run again, since it returns
    /// early while the canvas is in world space; the new measurement is taken a frame later in
    /// UpdateResolutionNextFrame.
    /// </summary>
    public void UpdateScale()
    {
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        StartCoroutine(UpdateResolutionNextFrame());
    }
    public void ShowPageInABit(MenuPages pageType, bool forceReshow=false)
    {
        StartCoroutine(ShowPageInABitImpl(pageType, forceReshow));
    }
    /// <summary>
    /// Waits for two end-of-frame points before showing the page, then rescales the canvas for the
    /// new layout.
    /// </summary>
    IEnumerator ShowPageInABitImpl(MenuPages pageType, bool forceReshow = false)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ShowPage(pageType, forceReshow);
        UpdateScale();
    }

    public MenuPage ReShowPage(MenuPages pageType)
    {
        return ShowPage(pageType, true);
    }

    public bool IsPageActive(MenuPages pageType)
    {
        return pageType == activePageType;
    }
    public bool IsPopupActive(MenuPopups popupType)
    {
        return activePopups.ContainsKey(popupType);
    }
    /// <summary>
    /// Uses the inspector tutorialPage prefab but registers it as InGamePage, so IsPageActive and
    /// DoIfActive treat the tutorial as the in-game page. Unlike ShowPage it does not touch the
    /// loading screen or pending level-ups.
    /// </summary>
    public MenuPage ShowTutorialPage(Game game)
    {
        MenuPage page = GetAndMakeActive(MenuPages.InGamePage, Instantiate(tutorialPage));
        page.Show();

        SoundManager.PlaySoundForTrigger(SoundEffectTrigger.PageShow);
        return page;
    }

    /// <summary>
    /// Polls reachability and, while the frame-rate indicator is visible, updates its color and the
    /// fps label.
    /// </summary>
    void Update()
    {
        frameNum++;
        // frameNum climbs to 32 and is then reset, so the offline banner is checked once every 32
        // frames and toggled only when its state differs from the current reachability.
        if (frameNum > 31)
        {
            frameNum = 0;
            if (offlineContainer.activeSelf != (Application.internetReachability == NetworkReachability.NotReachable))
            {
                offlineContainer.SetActive(Application.internetReachability == NetworkReachability.NotReachable);
            }
        }

        if (FrameRateIndicator.gameObject.activeSelf)
        {
            // The color is recomputed only when targetFrameRate changes: -1 shows blue, other
            // values blend from red at 0 to green at 60, so a target of 30 gives the halfway color
            // and anything above 60 clamps to green.
            if (lastTargetFrameRate != Application.targetFrameRate)
            {
                if (Application.targetFrameRate == -1)
                {
                    FrameRateIndicator.color = Color.blue;
                }
                else
                {
                    FrameRateIndicator.color = Color.Lerp(Color.red, Color.green, (float)Application.targetFrameRate/60f);
                }
                lastTargetFrameRate = Application.targetFrameRate;
            }

            // Shows the smoothed instantaneous rate; a smoothDeltaTime of 0.02 seconds gives 50,
            // and the cast truncates toward zero.
            FrameRate.text = ((int)(1 / Time.smoothDeltaTime)).ToString();
            FrameRateManager.OnUpdate();
        }
    }

    /// <summary>
    /// Yields one frame after UpdateScale's render-mode change before measuring the canvas again,
    /// then notifies listeners of the resolution change if any are subscribed.
    /// </summary>
    IEnumerator UpdateResolutionNextFrame()
    {
        yield return null;
        ConformToScreenSpace();
        if(GameManager.Instance.eventManager.OnScreenResolutionChange != null)
            GameManager.Instance.eventManager.OnScreenResolutionChange();
    }

    /// <summary>
    /// Invokes the callback with the active page's component only when the active page is of that
    /// type; otherwise nothing runs. The typed overloads below follow the same pattern.
    /// </summary>
    public void DoIfActive(Action<MainPage> callback)
    {
        if (activePageType == MenuPages.MainPage)
        {
            callback(activePage.GetComponent<MainPage>());
        }
    }
    public void DoIfActive(Action<InGamePage> callback)
    {
        if (activePageType == MenuPages.InGamePage)
        {
            callback(activePage.GetComponent<InGamePage>());
        }
    }

    public void DoIfActive(Action<LobbyPage> callback)
    {
        if (activePageType == MenuPages.LobbyPage)
        {
            callback(activePage.GetComponent<LobbyPage>());
        }
    }

    public void DoIfActive(Action<UserChatPage> callback)
    {
        if (activePageType == MenuPages.UserChatPage)
        {
            callback(activePage.GetComponent<UserChatPage>());
        }
    }

    public void DoIfActive(Action<LettersCollectionPage> callback)
    {
        if (activePageType == MenuPages.LettersCollectionPage)
        {
            callback(activePage.GetComponent<LettersCollectionPage>());
        }
    }

    public void DoIfActive(Action<ShopPage> callback)
    {
        if (activePageType == MenuPages.ShopPage)
        {
            callback(activePage.GetComponent<ShopPage>());
        }
    }

    /// <summary>
    /// Makes LobbyPage active, loading it only if it is not already active, and hands it to the
    /// callback; unlike ShowPage it does not call Show, play the page sound or end the loading
    /// screen.
    /// </summary>
    public void ShowWithArgs(Action<LobbyPage> callback)
    {
        var page = GetAndMakeActive(MenuPages.LobbyPage);
        var lobbyPage = page.GetComponent<LobbyPage>();
        callback(lobbyPage);

    }

    // The generic forms: each page class has the MenuPages member of its name
    public void DoIfActive<T>(Action<T> callback) where T : MenuPage
    {
        // A page class whose name has no matching MenuPages member never gets its callback run.
        if (activePageType.ToString() == typeof(T).Name)
        {
            callback(activePage.GetComponent<T>());
        }
    }

    public void ShowWithArgs<T>(Action<T> callback) where T : MenuPage
    {
        // Maps T's name to a MenuPages value through ToEnum, then activates that page like the
        // LobbyPage overload, again without calling Show.
        var page = GetAndMakeActive(typeof(T).Name.ToEnum<MenuPages>());
        callback(page.GetComponent<T>());
    }

    public void DoIfActive(Action<ObjectiveListPage> callback)
    {
        if (activePageType == MenuPages.ObjectiveListPage)
        {
            callback(activePage.GetComponent<ObjectiveListPage>());
        }
    }

    public void DoIfActive(Action<ClubPage> callback)
    {
        if (activePageType == MenuPages.ClubPage)
        {
            callback(activePage.GetComponent<ClubPage>());
        }
    }

    public void DoIfActive(Action<FriendsPage> callback)
    {
        if (activePageType == MenuPages.FriendsPage)
        {
            callback(activePage.GetComponent<FriendsPage>());
        }
    }

    public void DoIfActive(Action<CampaignPage> callback)
    {
        if (activePageType == MenuPages.CampaignPage)
        {
            callback(activePage.GetComponent<CampaignPage>());
        }
    }

    /// <summary>
    /// Pushes the user's current values to every UITopBar in view: one on the active page, any on
    /// open popups, and the floating dropdown. Nothing happens until a User exists, and the active
    /// page is expected to be set by then.
    /// </summary>
    public void UpdateCurrencies()
    {
        User user = GameManager.Instance.userData.User;
        if (user != null)
        {
            UITopBar topBar = GetActivePage().GetComponent<UITopBar>();
            if (topBar != null)
            {
                topBar.UpdateValues(user);
            }
            foreach(var kv in activePopups)
            {
                topBar = kv.Value.GetComponent<UITopBar>();
                if (topBar != null)
                {
                    topBar.UpdateValues(user);
                }
            }
            topBarDropdown.UpdateValues(user);
        }
    }
    /// <summary>
    /// Opens one popup of the given type on the overlay and returns its instance, or null when that
    /// type is already open or has no prefab name, so callers must handle null. Any popup other
    /// than SpinnerPopup ends the initial loading screen.
    /// </summary>
    public GameObject ShowPopup(MenuPopups popupType)
    {
        if (isDoingInitialLoad && popupType != MenuPopups.SpinnerPopup)
        {
            RevealAndUnloadLoadingScene();
        }
        if (activePopups.ContainsKey(popupType))
        {
            return null;
        }

        var path = "Prefabs/UIPrefabs/" + menuPopupsNames[(int)popupType];
        if (string.IsNullOrEmpty(menuPopupsNames[(int)popupType]))
        {
            BLLogger.LogError("No prefab set for Popup: " + path + " (" + (int)popupType + ")");
            return null;
        }
        var popup = Resources.Load<GameObject>(path);
        GameObject newPopup = Instantiate(popup);

        // Parented under the overlay and moved to the last sibling so the newest popup draws above
        // earlier ones.
        newPopup.transform.SetParent(OverlayContainer.transform, false);
        newPopup.transform.SetAsLastSibling();

        if (activePopups.ContainsKey(popupType))
        {
            return null;
        }
        else
        {
            activePopups.Add(popupType, newPopup);
        }

        // Both spinner popups open without the popup sound; every other type plays it.
        if (popupType != MenuPopups.SpinnerPopup && popupType != MenuPopups.WordFinderSpinnerPopup)
        {
            SoundManager.PlaySoundForTrigger(SoundEffectTrigger.PopupShow);
        }

        transitionManager.AnimatePopup(popupType, newPopup);

        return newPopup;
    }

    /// <summary>
    /// Fire-and-forget form of ShowPopup; the returned instance is discarded.
    /// </summary>
    public void ShowPopupIfNotOpen(MenuPopups popupType)
    {
        if (activePopups.ContainsKey(popupType))
        {
            return;
        }

        var popup = ShowPopup(popupType);
    }

    /// <summary>
    /// Dictionary indexer: throws KeyNotFoundException when the popup is not open, so check
    /// IsPopupActive first.
    /// </summary>
    public GameObject GetActivePopup(MenuPopups popupType)
    {
        return activePopups[popupType];
    }

    public MenuPage GetActivePage()
    {
        return activePage;
    }

    public void ClosePopup(MenuPopups popupType)
    {
        CloseIfOpenPopup(popupType);
    }
    /// <summary>
    /// No-op when the popup type is not open. The entry is removed right after the close animation
    /// is handed the popup, so IsPopupActive reports false and the same type can be opened again
    /// while the old one is still animating out.
    /// </summary>
    public void CloseIfOpenPopup(MenuPopups popupType)
    {
        if (activePopups.ContainsKey(popupType))
        {
            if (popupType != MenuPopups.SpinnerPopup && popupType != MenuPopups.WordFinderSpinnerPopup)
            {
                SoundManager.PlaySoundForTrigger(SoundEffectTrigger.PopupDismiss);
            }

            GameObject popup = activePopups[popupType];
            transitionManager.AnimateClosePopup(popupType, popup);

            activePopups.Remove(popupType);
        }
    }

    /// <summary>
    /// Finds the popup by its GameObject and closes it through ClosePopup. The return right after
    /// closing is required: ClosePopup removes the entry from activePopups, and continuing the
    /// foreach over the changed dictionary would throw InvalidOperationException. A component not
    /// registered as a popup is ignored.
    /// </summary>
    public void Close(MonoBehaviour popup)
    {
        foreach(KeyValuePair<MenuPopups, GameObject> popupPair in activePopups )
        {
            if(popupPair.Value == popup.gameObject)
            {
                ClosePopup(popupPair.Key);
                return;
            }
        }
    }
    
    /// <summary>
    /// The Open helpers below share one pattern: ShowPopup returns null when that popup type is
    /// already open, so the existing popup keeps its content and the new text is dropped without
    /// notice.
    /// </summary>
    public void OpenNoEscapePopup(String title, String info, bool showHelpUrl)
    {
        var popup = ShowPopup(MenuPopups.NoEscapePopup);
        var noEscapePopup = popup?.GetComponent<NoEscapePopup>();
        if (noEscapePopup)
            noEscapePopup.Open(title, info, showHelpUrl);
    }

    public void OpenNoEscapePopupWithError(String title, String info, String error, bool showHelpUrl)
    {
        var popup = ShowPopup(MenuPopups.NoEscapePopup);
        var noEscapePopup = popup?.GetComponent<NoEscapePopup>();
        if (noEscapePopup)
            noEscapePopup.OpenWithError(title, info, error, showHelpUrl);
    }
    public void OpenNoEscapePopupWithLink(string title, string info, string link)
    {
        var popup = ShowPopup(MenuPopups.NoEscapePopup);
        var noEscapePopup = popup?.GetComponent<NoEscapePopup>();
        if (noEscapePopup)
            noEscapePopup.OpenWithLink(title, info, link);
    }

    public void OpenInformationPopup(string title, string info, Action onClose, bool trackAsError = false)
    {
        var popup = ShowPopup(MenuPopups.InformationPopup);
        var informationPopup = popup?.GetComponent<InformationPopup>();
        if (informationPopup)
            informationPopup.Open(title, info, onClose, trackAsError, false);
    }
    public void OpenInformationPopup(string title, string info, bool trackAsError = false)
    {
        var popup = ShowPopup(MenuPopups.InformationPopup);
        var informationPopup = popup?.GetComponent<InformationPopup>();
        if (informationPopup)
            informationPopup.Open(title, info, trackAsError, false);
    }

    /// <summary>
    /// Differs from the other InformationPopup helpers by passing true as the last Open argument
    /// and never tracking as an error.
    /// </summary>
    public void OpenInformationPopupWithHelp(string title, string info, Action onClose)
    {
        var popup = ShowPopup(MenuPopups.InformationPopup);
        var informationPopup = popup?.GetComponent<InformationPopup>();
        if (informationPopup)
            informationPopup.Open(title, info, onClose, false, true);
    }

    /// <summary>
    /// Null button texts are passed here; the overload below supplies custom OK and cancel labels.
    /// </summary>
    public void OpenConfirmationPopup(string title, string info, Action onSuccess, Action onCancel)
    {
        var popup = ShowPopup(MenuPopups.ConfirmationPopup);
        var confirmationPopup = popup?.GetComponent<ConfirmationPopup>();
        if (confirmationPopup)
            confirmationPopup.Open(title, info, onSuccess, onCancel, null, null);
    }
    public void OpenConfirmationPopup(string title, string info, string okButtonText, string cancelButtonText, Action onSuccess, Action onCancel)
    {
        var popup = ShowPopup(MenuPopups.ConfirmationPopup);
        var confirmationPopup = popup?.GetComponent<ConfirmationPopup>();
        if (confirmationPopup)
            confirmationPopup.Open(title, info, onSuccess, onCancel, okButtonText, cancelButtonText);
    }

    /// <summary>
    /// Forwards a user refresh to the active page only; open popups are not notified. Before any
    /// page is shown the call is ignored.
    /// </summary>
    public void GotNewUser(User user)
    {
        if(activePage == null)
        {
            return;
        }
        activePage.GotNewUser(user);
    }

    /// <summary>
    /// Keeps the first UIManager as Instance; a later one removes only its own component, leaving
    /// its GameObject in place.
    /// </summary>
    private void Awake()
    {
        // Singleton
        if (Instance == null)
            Instance = this;
        else
            Destroy(this);

    }
    /// <summary>
    /// Celebrates a local player's word: it scans all celebrationThresholds and keeps the message
    /// of the last entry in list order whose minimum is met. With thresholds (20, A) then (50, B),
    /// 60 points shows B and 30 shows A; below 20 nothing opens. Other players' words are ignored.
    /// </summary>
    void OnWordPlayed(Player player, int points)
    {
        if (player.IsLocalPlayer)
        {
            String message = null;
            foreach(var threshold in GameManager.Instance.designInformation.celebrationThresholds)
            {
                if(points >= threshold.Item1)
                {
                    message = threshold.Item2;
                }
            }

            if(message != null)
            {
                OpenInformationPopup("Congrats!", message, false);
            }
        }
    }

    /// <summary>
    /// Must be called once a new User object exists, because the level-up callbacks are stored on
    /// that instance and a replaced User does not carry them.
    /// </summary>
    public void OnNewUserCreated()
    {
        GameManager.Instance.userData.User.DidLevelUpCallback = DidLevelUpCallback;
        GameManager.Instance.userData.User.DidLevelUpChampCallback = DidLevelUpChampCallback;
    }
    /// <summary>
    /// Hands the player level straight back to User.PlayerDidLevelUp; no UI is shown here.
    /// </summary>
    void DidLevelUpCallback(int _level)
    {
        GameManager.Instance.userData.User.PlayerDidLevelUp(_level);
    }
    /// <summary>
    /// Shows the champ level-up modal now when the active page allows it, or queues it when the
    /// page refuses. If the page allows it but the modal is already open, this level-up is neither
    /// shown nor queued.
    /// </summary>
    void DidLevelUpChampCallback(Champ champ, int _level)
    {
        if (activePage != null && !activePage.CanShowLevelupModal())
        {
            pendingLevelUps.Add(new Tuple<Champ, int>(champ, _level));
            return;
        }

        if (!Instance.IsPopupActive(MenuPopups.ChampLevelUpPopup))
        {
            Instance.ShowPopup(MenuPopups.ChampLevelUpPopup).GetComponent<ChampLevelUpPopup>().Open(champ, _level);
        }
    }
    /// <summary>
    /// Replaces the whole queue with what ChampLevels reports, dropping anything queued locally
    /// before.
    /// </summary>
    void CheckForPendingLevelups()
    {
        pendingLevelUps = GameManager.Instance.userData.User.ChampLevels.CheckForPendingLevelups();
    }

    public bool HasPendingLevelup()
    {
        return pendingLevelUps.Count > 0;
    }
    /// <summary>
    /// Shows at most one queued level-up per call, the oldest, and only when the page allows modals
    /// and no level-up popup is open; the rest wait for later calls such as the next ShowPage. With
    /// three queued, one ShowPage shows the first and leaves two.
    /// </summary>
    public void TryShowPendingLevelup()
    {
        if(pendingLevelUps.Count == 0)
        {
            return;
        }

        if (activePage != null && !activePage.CanShowLevelupModal())
        {
            return;
        }

        if (IsPopupActive(MenuPopups.ChampLevelUpPopup))
        {
            return;
        }

        var pendingLevelUp = pendingLevelUps[0];
        ShowPopup(MenuPopups.ChampLevelUpPopup).GetComponent<ChampLevelUpPopup>().Open(pendingLevelUp.Item1, pendingLevelUp.Item2);
        // Tuple equality is by value, and the first equal entry List.Remove finds is index 0
        // itself.
        pendingLevelUps.Remove(pendingLevelUp);
    }

    /// <summary>
    /// Subscribes to board events, then sets up the floating currency bar: positions are measured
    /// before Init and the bar is hidden until SlideInCurrencyBar runs. GameManager and its user
    /// data must already exist when Start runs.
    /// </summary>
    private void Start()
    {
        GameManager.Instance.eventManager.OnBlankLetterDropped += OnBlankLetterDropped;
        GameManager.Instance.eventManager.OnWordPlayed += OnWordPlayed;

        topBarDropdown.DetermineScreenPositions();
        topBarDropdown.Init(GameManager.Instance.userData.User);
        topBarDropdown.gameObject.SetActive(false);

        // First layout pass; later passes need UpdateScale to switch the canvas out of world space
        // first.
        ConformToScreenSpace();
    }

    /// <summary>
    /// Turns the canvas into a world-space panel that fills the UI camera's view, scaled by screen
    /// width, then insets the content and overlay by the device safe area. Example: a 1080 by 1920
    /// screen with a 540 by 960 canvas rect gives scale 2, position (540, 960), orthographic size
    /// 960, and a bottom safe inset of 60 pixels becomes an offset of 30 canvas units.
    /// </summary>
    void ConformToScreenSpace()
    {
        // Returns so a repeat call changes nothing; UpdateScale switches the render mode back
        // first when a new pass is needed.
        if (canvas.renderMode == RenderMode.WorldSpace)
            return;

        var windowWidth = Screen.width;
        var windowHeight = Screen.height;

        var rect = GetComponent<RectTransform>();

        float canvasWidth = rect.rect.size.x;
        float canvasHeight = rect.rect.size.y;

        //Using width for clip space
        float scale = (windowWidth / canvasWidth);

        float newCanvasWidth = canvasWidth * scale;
        float newCanvasHeight = canvasHeight * scale;

        float newX = newCanvasWidth / 2.0f;
        float newY = newCanvasHeight / 2.0f;

        canvas.renderMode = RenderMode.WorldSpace;
        transform.position = new Vector3(newX, newY, -2000.0f);
        transform.localScale = new Vector3(scale, scale, scale);
        // Half the scaled canvas height, so the orthographic camera shows the canvas's full
        // height.
        uiCamera.orthographicSize = (canvasHeight / 2.0f * scale);

        //Orientate our content 

        safeArea = Screen.safeArea;

        var rt = uiContainer.GetComponent<RectTransform>();
        // Safe-area insets are screen pixels, divided by scale to get canvas units; the right and
        // top offsets are negative distances from the screen's right and top edges.
        rt.offsetMin = new Vector2(safeArea.xMin / scale, safeArea.yMin / scale);
        rt.offsetMax = new Vector2(-(windowWidth - safeArea.xMax) / scale, -(windowHeight - safeArea.yMax) / scale);

        //Safe area stuffs
        float scaleUiTransform = OverlayCanvas.transform.localScale.x;

        // Overlay bars and the overlay container use the overlay canvas scale instead of the main
        // scale; the top bar gets the height above the safe area and the bottom bar the height
        // below it.
        RectTransform safeTopRT = safeAreaTopBar.GetComponent<RectTransform>();
        safeTopRT.sizeDelta = new Vector2(0, (windowHeight - safeArea.yMax) / scaleUiTransform);

        RectTransform safeBottomRT = safeAreaBottomBar.GetComponent<RectTransform>();
        safeBottomRT.sizeDelta = new Vector2(0, safeArea.yMin / scaleUiTransform);

        RectTransform overlayRt = OverlayContainer.GetComponent<RectTransform>();
        overlayRt.offsetMin = new Vector2(safeArea.xMin / scaleUiTransform, safeArea.yMin / scaleUiTransform);
        overlayRt.offsetMax = new Vector2(-(windowWidth - safeArea.xMax) / scaleUiTransform, -(windowHeight - safeArea.yMax) / scaleUiTransform);

        topBarDropdown.DetermineScreenPositions();
    }

    /// <summary>
    /// Opens the blank-letter picker and passes it the dropped tile.
    /// </summary>
    void OnBlankLetterDropped(LetterTile _letterRef)
    {
        var popup = Instance.ShowPopup(MenuPopups.BlankLettersPopup);
        var blankLetters = popup.GetComponent<BlankLettersPopup>();
        blankLetters.Open(_letterRef);
    }

    /// <summary>
    /// Checks first because ShowPopup returns null for a type that is already open, and Init would
    /// otherwise be called on nothing.
    /// </summary>
    public static void ShowSpinner()
    {
        if (Instance.IsPopupActive(MenuPopups.SpinnerPopup))
        {
            return;
        }
        var popup = Instance.ShowPopup(MenuPopups.SpinnerPopup);
        var spinner = popup.GetComponent<SpinnerPopup>();
        spinner.Init();
    }
    public static void CloseSpinner()
    {
        Instance.CloseIfOpenPopup(MenuPopups.SpinnerPopup);
    }

    public static void ShowWordFinderSpinner()
    {
        Instance.ShowPopupIfNotOpen(MenuPopups.WordFinderSpinnerPopup);
    }
    public static void CloseWordFinderSpinner()
    {
        Instance.CloseIfOpenPopup(MenuPopups.WordFinderSpinnerPopup);
    }

    /// <summary>
    /// Hides every tracked toast and collects objective ones; the hidden objects stay in the lists
    /// until ClearDeadToasts destroys them on the next add or close.
    /// </summary>
    public void CloseToasts()
    {
        if (toasts == null)
        {
            toasts = new List<GameObject>();
        }
        foreach (var toast in toasts)
        {
            toast.SetActive(false);
            UIObjectivesProgressToast obj = toast.GetComponent<UIObjectivesProgressToast>();
            if (obj != null)
            {
                obj.Collect();
            }
        }
        UpdateToastsScrim();
    }

    /// <summary>
    /// Dismisses one toast: objective toasts are collected, the object is deactivated, and if it
    /// was the newest top-down toast the one beneath is rebuilt in the full style. ClearDeadToasts
    /// then destroys the deactivated toast and drops it from both lists.
    /// </summary>
    public void DoCloseToast(GameObject obj)
    {
        UIObjectivesProgressToast removedToast = obj.GetComponent<UIObjectivesProgressToast>();
        if (removedToast != null)
        {
            removedToast.Collect();
        }

        obj.SetActive(false);

        // Show a stack of previous toasts when this one is dismissed
        if (topDownToasts.Count > 1 && topDownToasts[topDownToasts.Count - 1] == obj)
        {
            // The copy replaces the old object at the end of both lists; once ClearDeadToasts
            // removes the dismissed toast, the copy is the newest again. Objective toasts have no
            // copy, so they stay as they are.
            var nextToast = topDownToasts[topDownToasts.Count - 2];
            var nextToastCopy = MakeToastCopy(nextToast, false);
            if (nextToastCopy != null)
            {
                toasts.Remove(nextToast);
                topDownToasts.Remove(nextToast);
                Destroy(nextToast.gameObject);

                toasts.Add(nextToastCopy);
                topDownToasts.Add(nextToastCopy);
                nextToastCopy.transform.SetParent(topDownToastsContainer.transform, false);
            }
        }

        ClearDeadToasts();
        UpdateToastsScrim();
    }
    public void UpdateToastsScrim()
    {
    }

    /// <summary>
    /// Two passes: inactive toasts are collected and destroyed in the first loop and removed from
    /// the lists in the second, because removing from toasts while enumerating it would throw.
    /// </summary>
    void ClearDeadToasts()
    {
        if(toasts == null)
        {
            return;
        }
        List<GameObject> deleteToasts = new List<GameObject>();
        foreach (var obj in toasts)
        {
            if (!obj.activeSelf)
            {
                deleteToasts.Add(obj);
                Destroy(obj);
            }
        }

        foreach(var obj in deleteToasts)
        {
            toasts.Remove(obj);
            topDownToasts.Remove(obj);
        }
    }
    /// <summary>
    /// Adds a toast: dead toasts are cleared, the current newest top-down toast is swapped for its
    /// stackable copy, and the new toast is parented to the bottom-up or top-down container and
    /// tracked. Only top-down toasts join topDownToasts, so only they take part in stacking.
    /// </summary>
    public void DoAddToast(GameObject obj, bool bottomUp)
    {
        if (toasts == null)
        {
            toasts = new List<GameObject>();
        }

        ClearDeadToasts();

        // Replace the topDown toast with a stackable variant
        if (topDownToasts.Count > 0)
        {
            var prevToast = topDownToasts[topDownToasts.Count - 1];
            var prevToastCopy = MakeToastCopy(prevToast, true);
            if (prevToastCopy != null)
            {
                toasts.Remove(prevToast);
                topDownToasts.Remove(prevToast);
                Destroy(prevToast.gameObject);

                toasts.Add(prevToastCopy);
                topDownToasts.Add(prevToastCopy);
                prevToastCopy.transform.SetParent(topDownToastsContainer.transform, false);
            }
        }

        User user = GameManager.Instance.userData.User;

        // Objective toasts are only shown when the user's missions should be shown
        var isObjectiveToast = obj.GetComponent<UIObjectivesProgressToast>() != null;
        var shouldShowToast = true;
        if (isObjectiveToast)
        {
            // When objective toasts are hidden, or the user has no ObjectivesProgressManager, the
            // object is neither parented nor tracked by this manager. The user must exist here.
            shouldShowToast = user.ObjectivesProgressManager != null && user.ObjectivesProgressManager.ShouldShowMissions;
        }

        if (shouldShowToast)
        {
            if (bottomUp)
            {
                obj.transform.SetParent(bottomUpToastsContainer.transform, false);
            }
            else
            {
                obj.transform.SetParent(topDownToastsContainer.transform, false);
                topDownToasts.Add(obj);
            }
            toasts.Add(obj);
        }

        UpdateToastsScrim();
    }

    /// <summary>
    /// Builds a fresh instance of the matching prefab, stackable or full style, initialized from
    /// the old toast; returns null for any other toast kind, which tells callers to keep the
    /// original.
    /// </summary>
    GameObject MakeToastCopy(GameObject toast, bool stackStyle)
    {
        var userOnlineToast = toast.GetComponent<UserOnlineToast>();
        if (userOnlineToast != null)
        {
            var newUserOnlineToast = Instantiate(stackStyle ? this.userOnlineStackableToast : this.userOnlineToast);
            newUserOnlineToast.Init(userOnlineToast);
            return newUserOnlineToast.gameObject;
        }

        var chatMessageToast = toast.GetComponent<ChatMessageToast>();
        if (chatMessageToast != null)
        {
            var newChatMessageToast = Instantiate(stackStyle ? this.chatMessageStackableToastsPrefab : this.chatMessageToastsPrefab);
            newChatMessageToast.Init(chatMessageToast);
            return newChatMessageToast.gameObject;
        }

        var moveMessageToast = toast.GetComponent<MoveMessageToast>();
        if (moveMessageToast != null)
        {
            var newMoveMessageToast = Instantiate(stackStyle ? this.moveMessageStackableToastsPrefab : this.moveMessageToastsPrefab);
            newMoveMessageToast.Init(moveMessageToast);
            return newMoveMessageToast.gameObject;
        }

        // Defaults, only for ObjectivesProgressToast
        return null;
    }

    /// <summary>
    /// Static entry point; toasts default to the bottom-up container.
    /// </summary>
    public static void AddToast(GameObject obj, bool bottomUp=true)
    {
        Instance.DoAddToast(obj, bottomUp);
    }

    /// <summary>
    /// Forwards pause to each objective toast; other toast kinds are skipped. ResumeObjectiveToasts
    /// mirrors it.
    /// </summary>
    public void PauseObjectiveToasts()
    {
        if (toasts == null || toasts.Count == 0)
        {
            return;
        }

        foreach (var toast in toasts)
        {
            var objective = toast.GetComponent<UIObjectivesProgressToast>();
            if (objective != null)
            {
                objective.OnPaused();
            }
        }

        UpdateToastsScrim();
    }

    public void ResumeObjectiveToasts()
    {
        if (toasts == null || toasts.Count == 0)
        {
            return;
        }

        foreach (var toast in toasts)
        {
            var objective = toast.GetComponent<UIObjectivesProgressToast>();
            if (objective != null)
            {
                objective.OnResumed();
            }
        }

        UpdateToastsScrim();
    }

    /// <summary>
    /// These factories return unparented instances; DoAddToast places and tracks them.
    /// </summary>
    public UIObjectivesProgressToast InstantiateNewObjectiveToastPrefap()
    {
        return Instantiate(uiObjectiveToastsPrefab);
    }

    public ChatMessageToast InstantiateNewChatMessageToast()
    {
        return Instantiate(chatMessageToastsPrefab);
    }

    public UserOnlineToast InstantiateUserOnlineToast()
    {
        return Instantiate(userOnlineToast);
    }

    public MoveMessageToast InstantiateNewMoveMessageToast()
    {
        return Instantiate(moveMessageToastsPrefab);
    }

    /// <summary>
    /// Slides the floating bar in only when the active page has no UITopBar of its own and the bar
    /// is not already active, so repeated calls during a slide do nothing.
    /// </summary>
    public void SlideInCurrencyBar()
    {
        if (GetActivePage() != null && GetActivePage().GetComponent<UITopBar>() != null)
        {
            return;
        }
        // It's on the way in or out
        if (topBarDropdown.gameObject.activeSelf)
        {
            return;
        }
        StartCoroutine(topBarDropdown.SlideIn());
    }

    public void SyncCurrencyCount()
    {
        UpdateCurrencies();
    }
    /// <summary>
    /// Routes a doober to the active page's DooberReceiver first; if that yields nothing, to the
    /// floating bar when it is visible; otherwise returns null.
    /// </summary>
    public GameObject GetDooberDestinationForItem(Item item)
    {
        GameObject destination = null;
        
        if (activePage)
        {
            var dooberPage = activePage.GetComponent<DooberReceiver>();
            if (dooberPage)
            {
                destination = dooberPage.GetDestinationForItem(item);
                if (destination != null)
                {
                    return destination;
                }
            }
        }
        if (topBarDropdown.gameObject.activeSelf)
        {
            destination = topBarDropdown.GetDestinationForItem(item);
        }
        return destination;
    }
    /// <summary>
    /// Notifies the page's receiver, then slides the floating bar out when it is shown and
    /// DooberLayer has exactly one child left.
    /// </summary>
    public void OnDooberCollected(Doober doober)
    {
        if (activePage)
        {
            var dooberPage = activePage.GetComponent<DooberReceiver>();
            if (dooberPage != null && dooberPage.OnDooberReceived != null)
            {
                dooberPage.OnDooberReceived(doober);
            }
        }

        if (!topBarDropdown.gameObject.activeSelf)
        {
            return;
        }
        if (DooberLayer.transform.childCount == 1)
        {
            StartCoroutine(topBarDropdown.SlideOut());
        }
    }

    public void HideTopBarWidget()
    {
        topBarDropdown.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads the IronSource prefab from Resources and keeps it across scene loads.
    /// </summary>
    public void InstantiateIronSource()
    {
        var ironSource = Instantiate(Resources.Load<GameObject>("IronSource"));
        DontDestroyOnLoad(ironSource);
    }

    /// <summary>
    /// Forwards pause state to IronSource and, when a server user id is known, records online
    /// state: resuming updates the login timestamp with the current game id or an empty string,
    /// pausing marks the user offline. The chat manager and analytics are told in either case when
    /// present.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        IronSource.Agent.onApplicationPause(pauseStatus);

        if (GameManager.Instance.userData != null && GameManager.Instance.userData.serverUser != null && GameManager.Instance.userData.serverUser.UserId != null)
        {
            string gameId = String.Empty;
            if (GameManager.Instance.userData.currentPlayingGame != null && !string.IsNullOrEmpty(GameManager.Instance.userData.currentPlayingGame.GameId))
            {
                gameId = GameManager.Instance.userData.currentPlayingGame.GameId;
            }
            if (!pauseStatus)
            {
                GameManager.Instance.saveStateManager.UpdateLoginTimeStamp(GameManager.Instance.userData.serverUser.UserId, gameId);
            }
            else
            {
                GameManager.Instance.saveStateManager.UpdateSetOffline(GameManager.Instance.userData.serverUser.UserId);
            }
            var user = GameManager.Instance.userData.User;
            if (user != null && user.ChatManager != null)
            {
                user.ChatManager.ApplicationPaused(pauseStatus);
            }
        }

        if (AnalyticsManager.HasInstance)
        {
            AnalyticsManager.Instance.OnApplicationPause(pauseStatus);
        }
    }

    /// <summary>
    /// Used by toast producers to avoid showing one message twice; ids are kept for the lifetime of
    /// this component.
    /// </summary>
    public bool HasToastedMessage(string messageId)
    {
        return SeenMessageIds.Contains(messageId);
    }
    public void AddToastedMessage(string messageId)
    {
        SeenMessageIds.Add(messageId);
    }

    public bool IsNoEscapeShown()
    {
        return activePopups.ContainsKey(MenuPopups.NoEscapePopup);
    }

    /// <summary>
    /// Runs the callback once after the delay in scaled time; as a coroutine on this component it
    /// does not fire if this object is deactivated or destroyed first.
    /// </summary>
    public void ScheduleCallback(float seconds, Action callback)
    {
        StartCoroutine(ScheduleCallbackCoroutine(seconds, callback));
    }

    public IEnumerator ScheduleCallbackCoroutine(float seconds, Action callback)
    {
        yield return new WaitForSeconds(seconds);
        callback();
    }

    /// <summary>
    /// Starts the initial loading state once: every camera not named LoadingCamera and the overlay
    /// are switched off and remembered. Repeat calls while loading do nothing.
    /// </summary>
    public void HideForLoadingScreen()
    {
        if (isDoingInitialLoad)
            return;

        isDoingInitialLoad = true;
        var cams = Camera.allCameras;

        foreach (var cam in cams)
        {
            if (cam.name != "LoadingCamera")
            {
                mainSceneCams.Add(cam);
                cam.gameObject.SetActive(false);
            }
        }
        OverlayContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ends the loading state once: remembered cameras and the overlay come back, then the first
    /// AdditiveSceneLoader found among the root objects of the build-index-0 scene unloads its
    /// scene. Calls outside the loading state do nothing.
    /// </summary>
    public void RevealAndUnloadLoadingScene()
    {
        if (!isDoingInitialLoad)
            return;
        isDoingInitialLoad = false;
        foreach (var cam in mainSceneCams)
        {
            cam.gameObject.SetActive(true);
        }
        OverlayContainer.gameObject.SetActive(true);

        var boardScene = SceneManager.GetSceneByBuildIndex(0);
        var rootObjects = boardScene.GetRootGameObjects();
        foreach (var rootObj in rootObjects)
        {
            var loadingSceneObj = rootObj.GetComponent<AdditiveSceneLoader>();
            if (loadingSceneObj != null)
            {
                loadingSceneObj.UnloadScene();
                break;
            }
        }
    }
}
