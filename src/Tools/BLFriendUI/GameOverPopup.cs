/*
 * Shows the end-of-game result for the current game, with the local player on the left, the
 * opponent on the right, and a win, lose or draw banner. Open must be called first: it takes the
 * current game from user data, records that its end was seen, then fills the popup. The result is
 * chosen by comparing the game's WinLossStatus with each player's user id. The buttons then offer
 * a rematch unless one is already pending against the opponent. Several setup methods are virtual
 * or protected, so a subclass can change how they fill the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameOverPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;

    [Header("Colors")]
    [SerializeField]
    private Color winnerLabelColor;
    [SerializeField]
    private Color looserLabelColor;
    [SerializeField]
    private Color winnerTextColor;
    [SerializeField]
    private Color winnerBackgroundColor;
    [SerializeField]
    private Color looserTextColor;
    [SerializeField]
    private Color looserBackgroundColor;

    [Header("Central")]
    [SerializeField]
    protected GameObject WinBanner;
    [SerializeField]
    protected Text WinBannerText;
    [SerializeField]
    protected GameObject LoseBanner;
    [SerializeField]
    protected Text LoseBannerText;
    [SerializeField]
    private GameObject DrawBanner;
    [SerializeField]
    private Text DrawBannerText;

    [Header("Left Player")]
    [SerializeField]
    protected ChampSprite leftChamp;
    [SerializeField]
    protected Text leftPlayerName;
    [SerializeField]
    private Text leftPlayerNameLetter;
    [SerializeField]
    private Text leftPlayerScore;
    [SerializeField]
    private Text leftPlayerBestWordLabel;
    [SerializeField]
    private Text leftPlayerBestWord;
    [SerializeField]
    private Text leftPlayerBestWordPoints;
    [SerializeField]
    private Image leftPlayerProfileIcon;
    [SerializeField]
    protected GameObject leftLight;
    [SerializeField]
    protected GameObject leftWinShadow;
    [SerializeField]
    protected GameObject leftLoseShadow;

    [Header("Right Player")]
    [SerializeField]
    protected ChampSprite rightChamp;
    [SerializeField]
    protected Text rightPlayerName;
    [SerializeField]
    protected Text rightPlayerLetter;
    [SerializeField]
    protected Text rightPlayerScore;
    [SerializeField]
    protected Text rightPlayerBestWordLabel;
    [SerializeField]
    protected Text rightPlayerBestWord;
    [SerializeField]
    protected Text rightPlayerBestWordPoints;
    [SerializeField]
    protected Image rightPlayerProfileIcon;
    [SerializeField]
    protected GameObject rightLight;
    [SerializeField]
    protected GameObject rightWinShadow;
    [SerializeField]
    protected GameObject rightLoseShadow;

    [SerializeField]
    protected Button rematchButton;
    [SerializeField]
    protected Button noRematchButton;
    [SerializeField]
    protected Button closeButton;

    protected Game game;

    public void Open()
    {
        background.SetActive(true);
        // The game is kept in a field because every setup method and both button handlers read it,
        // so Open must run before any of them.
        game = GameManager.Instance.userData.currentPlayingGame;

        // A true result means the record changed, so the game and user are saved. The empty
        // callback ignores the outcome of that save.
        bool updatedLocalUser = game.RecordEndOfGameSeen();

        if (updatedLocalUser) 
        {
            GameManager.Instance.saveStateManager.UpdateGameAndUser(game, ()=>{});
        }

        SetupPopup();
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }

    void SetupPopup()
    {
        string winStatus = game.WinLossStatus;
        string localUserId = game.LocalPlayer.UserId;
        string remoteUserId = game.RemotePlayer.UserId;

        // Player panels are filled inside a try, so an exception there is logged and the banners
        // and rematch buttons are still set.
        try {
            SetDefaults();
        } catch (Exception e) {
            BLLogger.LogException(e);
        }

        // For example, a WinLossStatus equal to the local id shows the win layout, and the
        // opponent's resign flag picks the banner text. A value that matches neither id falls
        // through to a draw.
        if (winStatus == localUserId) {
            SetWinForFirstUser(game.RemotePlayer.DidResign, game.WasTimeout);
        } else if (winStatus == remoteUserId) {
            SetWinForSecondUser(game.LocalPlayer.DidResign, game.WasTimeout);
        } else {
            SetDraw();
        }

        SetRematch();
    }

    private void SetDefaults()
    {
        SetUserUI();
        SetOpponentUI();
    }

    protected virtual void SetUserUI()
    {
        leftPlayerName.text = game.LocalPlayer.Name.ToUpper();
        leftPlayerNameLetter.text = game.LocalPlayer.Initial;
        leftPlayerScore.text = game.LocalPlayer.Score.ToString();
        leftChamp.SetSkin(game.LocalPlayer.Skin);
        // Cleared first, so a missing best word leaves the field empty instead of keeping the
        // prefab's text.
        leftPlayerBestWord.text = string.Empty;
        if (game.LocalPlayer.BestWord != null) {
            leftPlayerBestWord.text = game.LocalPlayer.BestWord.ToUpper();
        }
        // For example, a best word score of 42 reads "42 pts.", and the points label is hidden
        // whenever the best word text is empty.
        leftPlayerBestWordPoints.text = game.LocalPlayer.BestWordScore.ToString() + " pts.";
        leftPlayerBestWordPoints.gameObject.SetActive(!string.IsNullOrEmpty(leftPlayerBestWord.text));
        
        User localUser = game.LocalPlayer.User;
        // The profile image is requested only when a URL exists; otherwise the icon's sprite is
        // left untouched.
        if (!string.IsNullOrEmpty(localUser.ProfileURL))
        {
            AssetManager.Instance.GetProfileSprite(localUser.ProfileURL, localUser.ProfileCacheKey, leftPlayerProfileIcon);
        }
    }

    protected virtual void SetOpponentUI()
    {
        // When user data has a summary for the opponent, it supplies the displayed name and the
        // profile picture. Without one, the name comes from the game record and no picture is
        // requested.
        UserSummary summary = GameManager.Instance.userData.GetUserSummary(game.RemotePlayer.UserId);

        string opponentName = game.RemotePlayer.Name.ToUpper();
        if (summary != null)
        {
            opponentName = summary.GetNameForDisplay().ToUpper();
        }

        rightPlayerName.text = opponentName;
        rightChamp.SetSkin(game.RemotePlayer.Skin);
        rightPlayerLetter.text = game.RemotePlayer.Initial;
        if (summary != null && !string.IsNullOrEmpty(summary.ProfileURL)) 
        {
            AssetManager.Instance.GetProfileSprite(summary.ProfileURL, summary.ProfileCacheKey, rightPlayerProfileIcon);
        }

        SetOpponentStats();
    }

    /// <summary>
    /// Fills the opponent's score and best word the same way as the local panel, hiding the points
    /// label when there is no best word.
    /// </summary>
    protected void SetOpponentStats()
    {
        rightPlayerScore.text = game.RemotePlayer.Score.ToString();
        rightPlayerBestWord.text = string.Empty;
        if (game.RemotePlayer.BestWord != null) {
            rightPlayerBestWord.text = game.RemotePlayer.BestWord.ToUpper();
        }
        rightPlayerBestWordPoints.text = game.RemotePlayer.BestWordScore.ToString() + " pts.";
        rightPlayerBestWordPoints.gameObject.SetActive(!string.IsNullOrEmpty(rightPlayerBestWord.text));
    }

    /// <summary>
    /// Local player won, so the win banner shows, the left champion dances and the right one is
    /// defeated. Here wasResigned refers to the opponent. When it is false the banner text is left
    /// unchanged; otherwise the right-hand displayed name is put before FORFEITED! on a timeout and
    /// before RESIGNED! if not.
    /// </summary>
    protected virtual void SetWinForFirstUser(bool wasResigned, bool wasTimeout)
    {
        WinBanner.SetActive(true);
        LoseBanner.SetActive(false);
        DrawBanner.SetActive(false);

        leftChamp.SetDance();
        rightChamp.SetDefeat();

        leftWinShadow.SetActive(true);
        leftLoseShadow.SetActive(false);
        rightWinShadow.SetActive(false);
        rightLoseShadow.SetActive(true);

        // Each light copies its side's win shadow state set just above, so the shadows must be set
        // first.
        leftLight.SetActive(leftWinShadow.activeSelf);
        rightLight.SetActive(rightWinShadow.activeSelf);

        if (wasResigned) 
        {
            if (wasTimeout) {
                // Reads rightPlayerName, which SetOpponentUI filled during SetDefaults earlier in
                // SetupPopup.
                WinBannerText.text = rightPlayerName.text+" FORFEITED!";
            } else {
                WinBannerText.text = rightPlayerName.text+" RESIGNED!";
            }
        }
    }

    /// <summary>
    /// Opponent won: this mirrors SetWinForFirstUser but uses the lose banner. Here wasResigned
    /// refers to the local player, and the text addresses them directly.
    /// </summary>
    protected virtual void SetWinForSecondUser(bool wasResigned, bool wasTimeout)
    {
        WinBanner.SetActive(false);
        LoseBanner.SetActive(true);
        DrawBanner.SetActive(false);

        leftChamp.SetDefeat();
        rightChamp.SetDance();

        leftWinShadow.SetActive(false);
        leftLoseShadow.SetActive(true);
        rightWinShadow.SetActive(true);
        rightLoseShadow.SetActive(false);

        leftLight.SetActive(leftWinShadow.activeSelf);
        rightLight.SetActive(rightWinShadow.activeSelf);

        if (wasResigned) 
        {
            if (wasTimeout) {
                LoseBannerText.text = "YOU'VE FORFEITED!";
            } else {
                LoseBannerText.text = "YOU'VE RESIGNED!";
            }
        }
    }

    /// <summary>
    /// A draw shows both champions dancing, with both win shadows and both lights on.
    /// </summary>
    private void SetDraw()
    {
        WinBanner.SetActive(false);
        LoseBanner.SetActive(false);
        DrawBanner.SetActive(true);

        leftChamp.SetDance();
        rightChamp.SetDance();

        leftWinShadow.SetActive(true);
        leftLoseShadow.SetActive(false);
        rightWinShadow.SetActive(true);
        rightLoseShadow.SetActive(false);

        leftLight.SetActive(leftWinShadow.activeSelf);
        rightLight.SetActive(rightWinShadow.activeSelf);
    }

    /// <summary>
    /// A pending match against this opponent hides both the rematch and close buttons and shows
    /// only the no-rematch button.
    /// </summary>
    protected virtual void SetRematch()
    {
        bool allowRematch = !(GameManager.Instance.userData.HasPendingMatchedAgainst(game.RemotePlayer.UserId));

        rematchButton.gameObject.SetActive(allowRematch);
        closeButton.gameObject.SetActive(allowRematch);
        noRematchButton.gameObject.SetActive(!allowRematch);
    }

    /// <summary>
    /// Leaves the game by raising the exit event, closing the popup and switching the state machine
    /// to the menu, in that order.
    /// </summary>
    public void OnMainMenu()
    {
        GameManager.Instance.eventManager.OnExitGame("OnExitGame");
        Close();
        GameManager.Instance.stateMachine.ChangeState(GameStates.Menu);
    }

    public virtual void OnRematchMenu()
    {
        string remoteId = game.RemotePlayer.UserId;

        // The spinner covers the profile request, and both the success and failure callbacks close
        // it.
        UIManager.ShowSpinner();

        GameManager.Instance.saveStateManager.GetUserProfileById(remoteId, (string _reponse) => 
        {
            // The as cast yields null when the response is not a JSON object.
            SimpleJSON.JSONObject jsonResult = SimpleJSON.JSONNode.Parse(_reponse) as SimpleJSON.JSONObject;

            UIManager.CloseSpinner();
            // The popup closes and the menu state is entered before the lobby event and page, so
            // the rematch starts from the menu.
            Close();
            GameManager.Instance.stateMachine.ChangeState(GameStates.Menu);

            WordsUser friend = new WordsUser(remoteId, jsonResult);

            GameManager.Instance.eventManager.OnLobbyPlayerChecked(friend, GameStartMode.Rematch);
            UIManager.Instance.ShowPage(MenuPages.LobbyPage);

        }, (string _response) =>
        {
            // On failure only the spinner closes, and the popup stays open with its buttons.
            UIManager.CloseSpinner();
        });
    }
}
