/*
 * Runs the main-menu state. On entry it waits for DictionaryWordCheck to initialize, then routes
 * by how the app was opened: an end-turn, chat, second-champ or campaign notification, shop or
 * campaign params, or the main page. It subscribes to OnNotificationOpened on entry and
 * unsubscribes on exit, so notifications opened while in the menu use the same routing. The static
 * ShowPageDelayed flag makes the main or campaign page open via ShowPageInABit until a route
 * clears it. A refresh leaves for the DownloadGames state.
 */
using System.Collections;
using System.Collections.Generic;
using Firebase.Messaging;

public class MenuGameState : GameState
{
    /// <summary>
    /// Static, so it persists across re-entries. After a route here shows a page or starts a game,
    /// it is false and pages open without the delay.
    /// </summary>
    private static bool ShowPageDelayed = true;

	#region GameState Overrides

    /// <summary>
    /// Entry runs in a coroutine hosted by UIManager so it can wait across frames.
    /// </summary>
    public override void OnEnter(Dictionary<string, object> _params)
    {
        UIManager.Instance.StartCoroutine(WaitAndEnter(_params));
    }

    /// <summary>
    /// Polls once per frame with no time limit; DoOnEnter runs on the first frame the dictionary
    /// reports initialized.
    /// </summary>
    public IEnumerator WaitAndEnter(Dictionary<string, object> _params)
    {
        //Wait for dictionary to load
        while (!DictionaryWordCheck.Instance.IsInitialzed)
        {
            yield return new UnityEngine.WaitForEndOfFrame();
        }

        DoOnEnter(_params);
    }

    /// <summary>
    /// Notifications are checked first in a fixed order (end turn, chat, second champ, campaign),
    /// then params, then the current page; only one route runs. The handler is added here, so each
    /// entry needs a matching OnExit or it would be attached twice.
    /// </summary>
    public void DoOnEnter(Dictionary<string, object> _params)
    {
        //The only way to get to menu is to have opened a notif
        //or just be coming back from a different flow
        //or tapping a shortcut button
        //or the user finished a hatch but before that ended they received an invite to a new game
        GameManager.Instance.eventManager.OnNotificationOpened += OnNotificationOpened;

        if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.EndTurn))
        {
            //Go To InGameState
            OpenEndTurnNotif();
            UIManager.CloseSpinner();
        }
        else if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.ChatMessage))
        {
            UIManager.ShowSpinner();
            OpenChatNotif();
            UIManager.CloseSpinner();
        }
        else if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.SecondChamp))
        {
            OpenSecondChampNotif();
        }
        else if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.Campaign))
        {
            OpenCampaignNotif();
            UIManager.CloseSpinner();
        }
        else if(_params != null && _params.ContainsKey("shop-champ"))
        {
            UIManager.Instance.ShowPage(MenuPages.ShopPage, false);
            // The value must be a Champ, or the as cast yields null. The page is acted on only if
            // it is active after ShowPage.
            UIManager.Instance.DoIfActive<ShopPage>(delegate (ShopPage page)
            {
                page.SelectChamp(_params["shop-champ"] as Champ);
            });
        }
        else if(_params != null && _params.ContainsKey("campaign"))
        {
            UIManager.Instance.ShowPage(MenuPages.CampaignPage, false);
            if(_params.ContainsKey("node"))
            {
                UIManager.Instance.DoIfActive<CampaignPage>(delegate (CampaignPage page)
                {
                    // Unboxing to int requires the node value to be stored as an int.
                    page.OnNodeTapped((int)_params["node"]);
                });
            }
        }
        else if (UIManager.Instance.IsPageActive(MenuPages.MainPage))
        {
            // The main page is already up, so it is refreshed via Show instead of being opened
            // again.
            UIManager.Instance.DoIfActive<MainPage>(delegate (MainPage page)
            {
                page.Show();
            });
            UIManager.CloseSpinner();
        }
        else
        {
            DoDefaultIntroFlow();
        }
    }

    /// <summary>
    /// Shows the main page, delayed only while the flag is still true, and clears the flag.
    /// </summary>
    private void DoDefaultIntroFlow()
    {
        if(ShowPageDelayed)
            UIManager.Instance.ShowPageInABit(MenuPages.MainPage, false);
        else
            UIManager.Instance.ShowPage(MenuPages.MainPage, false);
        ShowPageDelayed = false;
    }

    public override void OnRefresh()
    {
        // OnExit runs as the state changes and removes the notification handler.
        GameManager.Instance.stateMachine.ChangeState(GameStates.DownloadGames, null);
    }

    public override void OnExit()
    {
        GameManager.Instance.eventManager.OnNotificationOpened -= this.OnNotificationOpened;
    }

	#endregion GameState Overrides

    #region notifications handling

    /// <summary>
    /// Same routing as DoOnEnter for notifications opened while already in the menu, without the
    /// spinner calls and without a fallback route.
    /// </summary>
    void OnNotificationOpened()
    {
        if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.EndTurn))
        {
            //Go To InGameState
            OpenEndTurnNotif();
        }
        else if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.ChatMessage))
        {
            OpenChatNotif();
        }
        else if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.SecondChamp))
        {
            OpenSecondChampNotif();
        }
        else if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.Campaign))
        {
            OpenCampaignNotif();
        }
    }

    void OpenEndTurnNotif()
    {
        FirebaseMessage message = GameManager.Instance.saveStateManager.FirebaseMessagingManager.GetOpenNotif();
        // The notification Data must contain gameId; a missing key throws from the indexer.
        string gameId = message.Data["gameId"];
        DownloadGame(gameId);
    }

    void DownloadGame(string gameId)
    {
        // No failure callback is passed, so only a successful download stores the game locally,
        // marks the main page as loading and changes to InGame with the id as the gameId param.
        GameManager.Instance.saveStateManager.DownloadGame(gameId,
            (string gameSummary, string gameDetail) =>
            {
                GameManager.Instance.userData.UpdateLocalGame(gameId, gameSummary, gameDetail);

                Dictionary<string, object> inGameParams = new Dictionary<string, object> { { "gameId", gameId } };

				UIManager.Instance.DoIfActive<MainPage>(delegate (MainPage page){
					page.setIsGameAlreadyLoading(true);
				});

                GameManager.Instance.stateMachine.ChangeState(GameStates.InGame, inGameParams);
                UIManager.Instance.UpdateScale();
                ShowPageDelayed = false;
                GameManager.Instance.OnLoadingComplete();
            });

    }

    void OpenChatNotif()
    {
        FirebaseMessage message = GameManager.Instance.saveStateManager.FirebaseMessagingManager.GetOpenNotif();
        string currentUserId = GameManager.Instance.userData.serverUser.UserId;
        // The sender becomes the active chat user; the senderId and roomId Data keys must exist or
        // the indexer throws.
        string remoteUserId = message.Data["senderId"];
        string roomId = message.Data["roomId"];
        UIManager.CloseSpinner();

        UIManager.Instance.ShowPage(MenuPages.UserChatPage, false);
        UIManager.Instance.DoIfActive<UserChatPage>(delegate (UserChatPage page)
        {
            page.ChangeActiveUser(remoteUserId);
        });
        UIManager.Instance.UpdateScale();
        ShowPageDelayed = false;
        GameManager.Instance.OnLoadingComplete();
    }

    void OpenSecondChampNotif()
    {
        FirebaseMessage message = GameManager.Instance.saveStateManager.FirebaseMessagingManager.GetOpenNotif();
        // Waits for game summaries: it subscribes, and if the list already exists it calls the
        // handler at once, which also unsubscribes it.
        GameManager.Instance.eventManager.GameSummariesReady += this.GameSummariesReady;
        if (GameManager.Instance.userData.InitialListIsCreated)
            GameSummariesReady();
    }

    void OpenCampaignNotif()
    {
        // Expiry is checked first because it may clear ActiveCampaign; with no campaign left, the
        // default main page flow runs.
        GameManager.Instance.userData.User.campaignProgress.CheckForExpiringCampaign();
        // was it too old and was it cleared?
        if (GameManager.Instance.userData.User.campaignProgress.ActiveCampaign != null)
        {
            if (ShowPageDelayed)
                UIManager.Instance.ShowPageInABit(MenuPages.CampaignPage, false);
            else
                UIManager.Instance.ShowPage(MenuPages.CampaignPage, false);

            GameManager.Instance.OnLoadingComplete();
            ShowPageDelayed = false;
        }
        else
        {
            DoDefaultIntroFlow();
        }
    }

    private void GameSummariesReady()
    {
        UIManager.CloseSpinner();
        // Unsubscribes first, so the handler runs once per request. It opens the first game where
        // it's the player's turn (from ids [a, b], only a is downloaded), or shows the main page
        // when there are none.
        GameManager.Instance.eventManager.GameSummariesReady -= this.GameSummariesReady;
        List<string> gameIds = GameManager.Instance.userData.GetMatchesIdsWhereIsMyTurn();
        if (gameIds.Count > 0)
        {
            DownloadGame(gameIds[0]);
        }
        else
        {
            if (ShowPageDelayed)
                UIManager.Instance.ShowPageInABit(MenuPages.MainPage, false);
            else
                UIManager.Instance.ShowPage(MenuPages.MainPage, false);

            ShowPageDelayed = false;
        }
    }

    void OnGetUnreadMessagesFail(string _reason)
    {
    }

    #endregion

}
