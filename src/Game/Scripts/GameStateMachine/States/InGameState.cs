/*
 * Runs the in-game state. On entry it takes the first matching route from the parameters: a
 * tutorial game built locally, the current game, a passed LocalGame, or a game id that is found in
 * local data or downloaded. Games whose local player's champ is still unknown go through the
 * new-game flow instead. While active, it listens for opened notifications, and an end-turn
 * notification stores its game id in notifGameId, downloads the game and asks the state machine to
 * refresh, which reaches OnRefresh. A failed detail download returns to the menu.
 */
using System.Collections.Generic;
using Firebase.Messaging;
using SimpleJSON;
using UnityEngine;

public class InGameState : GameState
{
    // notification stuff
    string notifGameId;
    /// <summary>
    /// Set only when a game is entered through OpenGame or the rejected branch of StartNewGameFlow;
    /// OnExit treats non-null as the signal to clear the user's currently-watching entry.
    /// </summary>
    string openedGameId;

    /// <summary>
    /// Consumed once by ShowIngamePage, which marks the current game unseen and then clears the
    /// flag so later shows in this state keep hasSeenGame.
    /// </summary>
    bool firstView;

	#region GameState Overrides

    public override void OnEnter(Dictionary<string, object> _params)
    {
        // Paired with the unsubscribe in OnExit, so the handler only fires while this state is
        // active.
        GameManager.Instance.eventManager.OnNotificationOpened += this.OnNotificationOpened;

        firstView = _params.ContainsKey("firstView");

        // Branches are exclusive and checked in order. If "newGame" is present but
        // currentPlayingGame is null, the checks fall through to "gameRef" and "gameId".
        if (_params.ContainsKey("tutorial"))
        {
            StartTutorialFlow(_params["tutorial"] as Champ);
        }
        else if (_params.ContainsKey ("newGame") && GameManager.Instance.userData.currentPlayingGame != null) {
            ShowIngamePage ();
        } 
        else if(_params.ContainsKey("gameRef"))
        {
            OpenGame(_params["gameRef"] as LocalGame);
        }
        else if (_params.ContainsKey ("gameId")) 
        {
            CheckForLocalGame (_params ["gameId"].ToString ());
        }

        UIManager.Instance.DoIfActive<MainPage>(delegate(MainPage page)
        {
            page.setIsGameAlreadyLoading(true);
        });
    }

    /// <summary>
    /// Reached through RefreshCurrentState after DownloadGame. Downloads the detail for notifGameId
    /// again unless the active in-game page already refreshed that same game.
    /// </summary>
    public override void OnRefresh()
    {
        InGamePage inGamePage = ( UIManager.Instance.GetActivePage() as InGamePage );
        if (inGamePage != null)
        {
            if (inGamePage.GetLastRefreshedGame () != null && inGamePage.GetLastRefreshedGame ().GameId == notifGameId) {
                //Game already refreshed, no need to refresh again.
                return;
            }

            inGamePage.Hide ();
        }

        GameManager.Instance.eventManager.OnExitGame.Invoke("OnExitGame");

        //Download this specific game
        GameManager.Instance.saveStateManager.DownloadGameDetail(notifGameId,
            RefreshDownloadedGameSuccess,
            OnDownloadGameDetailFailed);
    }

    /// <summary>
    /// Clears the watching entry with an empty id, hides the in-game page, raises the exit event
    /// and drops the notification handler.
    /// </summary>
    public override void OnExit()
    {
        if (openedGameId != null)
        {
            GameManager.Instance.saveStateManager.UpdateCurrentlyWatching(GameManager.Instance.userData.User.UserId, string.Empty);
        }

        UIManager.Instance.DoIfActive<InGamePage>(delegate (InGamePage page)
        {
            page.Hide();
        });

        GameManager.Instance.eventManager.OnExitGame.Invoke("OnExitGame");
        GameManager.Instance.eventManager.OnNotificationOpened -= this.OnNotificationOpened;
    }

	#endregion GameState Overrides

    /// <summary>
    /// Reads currentPlayingGame at both ends, so it must be set before this is called.
    /// </summary>
    private void ShowIngamePage()
    {
        if (firstView) {
            GameManager.Instance.userData.currentPlayingGame.hasSeenGame = false;
            firstView = false;
        }

        // An active page is re-shown rather than shown a second time.
        if (UIManager.Instance.IsPageActive(MenuPages.InGamePage))
        {
            UIManager.Instance.ReShowPage(MenuPages.InGamePage);
        }
        else
        {
            UIManager.Instance.ShowPage(MenuPages.InGamePage, false);

        }

        // Reports the shown game as the one this user is watching.
        var gameId = GameManager.Instance.userData.currentPlayingGame.GameId;
        GameManager.Instance.saveStateManager.UpdateCurrentlyWatching(GameManager.Instance.userData.User.UserId, gameId);
    }

    /// <summary>
    /// The tutorial game is built from the default settings and the given champ, with no download.
    /// openedGameId stays unset, so exit leaves the watching entry alone.
    /// </summary>
    private void StartTutorialFlow(Champ champ)
    {
        GameSettingsConfig gameSettings = GameSettingsConfigManager.Instance.SettingsForId(GameManager.Instance.designInformation.DefaultGameSettings);
        Game tutorialGame = new Game(gameSettings, champ);
        LocalGame tutorialLocalGame = new LocalGame(tutorialGame);
        GameManager.Instance.eventManager.OnEnterGame.Invoke(tutorialLocalGame);

        UIManager.Instance.ShowTutorialPage(tutorialGame);
    }

    void CheckForLocalGame(string _gameId)
    {
        LocalGame localGame = GameManager.Instance.userData.GetLocalGame(_gameId);
        // Local data with a detail opens at once; without it, the detail is downloaded first and
        // the flow continues in OnDownloadGameDetailSuccess.
        if (localGame.gameDetail != null)
        {
            OpenGame(localGame);
        }
        else
        {
            //Otherwise download the game details before entering the game
            DownloadGameDetails(_gameId);
        }
    }

    /// <summary>
    /// Three outcomes: a "Rejected" game is entered like a normal open, a non-SmartMatch game shows
    /// the accept/reject popup, and a SmartMatch game goes to the lobby.
    /// </summary>
    void StartNewGameFlow(LocalGame localGame) {
        UIManager.CloseSpinner();

        if (localGame.gameSummary.winLossStatus == "Rejected")
        {
            openedGameId = localGame.gameId;
            GameManager.Instance.eventManager.OnEnterGame.Invoke(localGame);

            UIManager.Instance.DoIfActive<MainPage>(delegate (MainPage page)
            {
                page.setIsGameAlreadyLoading(false);
            });
            ShowIngamePage();
        }
        else if (localGame.gameSummary.GameStartMode != GameStartMode.SmartMatch)
        {
            AcceptRejectGamePopup popup = UIManager.Instance.ShowPopup(MenuPopups.AcceptRejectGamePopup).GetComponent<AcceptRejectGamePopup>();
            if (popup != null)
            {
                popup.Init(localGame);
            }
        }
        else
        {
            UIManager.Instance.ShowWithArgs<LobbyPage>(delegate (LobbyPage page)
            {
                page.Show(localGame);
            });
        }
    }

    /// <summary>
    /// Dereferences gameDetail without a check. The "gameRef" route must pass a game whose detail
    /// is already loaded.
    /// </summary>
    void OpenGame(LocalGame localGame)
    {
        //Check to see if we know the local player's champ
        if (localGame.gameDetail.LocalPlayer.Champ == ChampManager.Instance.UnknownChamp)
        {
            StartNewGameFlow(localGame);
        }
        else
        {
            openedGameId = localGame.gameId;
            GameManager.Instance.eventManager.OnEnterGame.Invoke(localGame);

            UIManager.Instance.DoIfActive<MainPage>(delegate (MainPage page)
            {
                page.setIsGameAlreadyLoading(false);
            });
            ShowIngamePage();
        }
    }

    private void OnNotificationOpened()
    {
        // Only end-turn and chat notifications are handled; any other type is ignored.
        if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.EndTurn))
        {
            FirebaseMessage message = GameManager.Instance.saveStateManager.FirebaseMessagingManager.GetOpenNotif();
            notifGameId = message.Data["gameId"];
            DownloadGame(notifGameId);
        }
        else if (GameManager.Instance.saveStateManager.FirebaseMessagingManager.AppOpenedFromNotif(NotificationMessageType.ChatMessage))
        {
            UIManager.Instance.ShowPage(MenuPages.UserChatPage, false);
        }
    }

    private void DownloadGame(string gameId)
    {
        // Only a success callback is given. On success, summary and detail are stored locally
        // before the refresh, so OnRefresh works with updated data.
        GameManager.Instance.saveStateManager.DownloadGame(gameId,
            (string gameSummary, string gameDetail) =>
            {
                GameManager.Instance.userData.UpdateLocalGame(gameId, gameSummary, gameDetail);
                GameManager.Instance.stateMachine.RefreshCurrentState();
            });

    }

    private void DownloadGameDetails(string gameId)
    {
        GameManager.Instance.saveStateManager.DownloadGameDetail(gameId,
            OnDownloadGameDetailSuccess,
            OnDownloadGameDetailFailed);
    }

    private void RefreshDownloadedGameSuccess(JSONObject detail)
    {
        // Looks up by notifGameId rather than by an id read from the detail.
        LocalGame localGame = GameManager.Instance.userData.GetLocalGame(notifGameId, detail);

        //Check to see if we know the local player's champ
        if (localGame.gameDetail.LocalPlayer.Champ == ChampManager.Instance.UnknownChamp)
        {
            StartNewGameFlow(localGame);
        }
        else
        {
            GameManager.Instance.eventManager.OnEnterGame.Invoke(localGame);

            // The page is re-shown only if it is still active.
            UIManager.Instance.DoIfActive<InGamePage>(delegate (InGamePage page)
            {
                UIManager.Instance.ReShowPage(MenuPages.InGamePage);
            });
        }
    }

    private void OnDownloadGameDetailSuccess(JSONObject detail)
    {
        // The game id comes from the "GameId" field of the downloaded detail.
        LocalGame localGame = GameManager.Instance.userData.GetLocalGame(detail["GameId"].Value, detail);
        OpenGame(localGame);
    }

    /// <summary>
    /// Shared by the initial detail download and the refresh path. Both end by clearing the spinner
    /// and loading flag and returning to the menu.
    /// </summary>
    private void OnDownloadGameDetailFailed(string _response)
    {
        Debug.LogError("Failed to download game detail: " + _response);
        UIManager.CloseSpinner();
        UIManager.Instance.DoIfActive<MainPage>(delegate (MainPage page)
        {
            page.setIsGameAlreadyLoading(false);
        });
        GameManager.Instance.stateMachine.ChangeState(GameStates.Menu);
    }
}
