/*
 * Init stores the game and the owning page and fills every part of the row; the Update methods can
 * also be called alone later to refresh one part. The opponent is the summary's remote player,
 * read through RemoteUserId. Taps are passed on: opening changes the state machine to InGame with
 * the game id, while reject and delete go back to MainPage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A game of the games list: the opponent (name, initial, online dot), the score, unread chat and the buttons to
// open, nudge, reject (an invitation) or delete (an ended game) it.
public class UIMainPageGames : MonoBehaviour
{
    [SerializeField] private Text friendName;
    [SerializeField] private Text friendLetter;
    [SerializeField] private Text scoreText;
    [SerializeField] private GameObject onlineIndicator;
    [SerializeField] private GameObject unreadBadge;
    [SerializeField] private Text unreadCount;
    [SerializeField] private GameObject loadingDetails;
    [SerializeField] private GameObject nudgeButton;
    [SerializeField] private GameObject rejectButton;
    [SerializeField] private GameObject deleteButton;

    private LocalGame game;
    private MainPage page;

    /// <summary>
    /// Read from the summary on every use, so it follows a replaced gameSummary.
    /// </summary>
    private string RemoteUserId { get { return game.gameSummary.RemotePlayer.UserId; } }

    public void Init(LocalGame _game, UserSummary friendData, MainPage _page, bool isEndedGames)
    {
        game = _game;
        page = _page;

        GameSummary summary = game.gameSummary;
        // Local score first, for example "120 - 95".
        scoreText.text = summary.LocalPlayer.Score + " - " + summary.RemotePlayer.Score;
        // Reject shows only for a running game outside the ended list in which the local player's
        // champ is still UnknownChamp.
        rejectButton.SetActive(!isEndedGames && !summary.IsGameOver && summary.LocalPlayer.Champ == ChampManager.Instance.UnknownChamp);

        UpdateFriendsName();
        UpdateOnlineStatus();
        UpdateUnreadMessages(GameManager.Instance.userData.User.ChatManager.GetUnreadCountForUser(RemoteUserId));
        UpdateHasDetails();
        UpdateNudgeButton();
        // Every row starts without the delete button; SetCanDelete turns it on later.
        SetCanDelete(false);
    }

    public string GetGameId()
    {
        return game.gameId;
    }

    public bool IsGameWithUser(string userId)
    {
        return RemoteUserId == userId;
    }

    public void UpdateFriendsName()
    {
        friendName.text = GameManager.Instance.userData.GetUserSummary(RemoteUserId).GetNameForDisplay();
        // The initial is taken from the displayed name, so friendName must be set first.
        friendLetter.text = UIUtils.GetInitialLetter(friendName.text).ToUpper();
    }

    public void UpdateOnlineStatus()
    {
        onlineIndicator.SetActive(GameManager.Instance.userData.IsUserOnline(RemoteUserId));
    }

    public void UpdateUnreadMessages(int count)
    {
        // The count text is set even at zero; only the hidden badge keeps it out of sight.
        unreadBadge.SetActive(count > 0);
        unreadCount.text = count.ToString();
    }

    // Shows that the game's details are still downloading (opening the game will wait for them)
    public void UpdateHasDetails()
    {
        loadingDetails.SetActive(game.gameDetail == null);
    }

    public void UpdateNudgeButton()
    {
        GameSummary summary = game.gameSummary;
        // Nudge needs a running game on the opponent's turn, and User.CanNudge then decides from
        // the opponent and the seconds since the last move.
        nudgeButton.SetActive(!summary.IsGameOver && !summary.CurrentPlayer.IsLocalPlayer &&
            GameManager.Instance.userData.User.CanNudge(RemoteUserId, summary.GetSecondsSinceLastMove()));
    }

    public void SetCanDelete(bool canDelete)
    {
        deleteButton.SetActive(canDelete);
    }

    public void OnTap()
    {
        // Ignores taps while MainPage reports a game loading, so a second tap can't start a second
        // state change.
        if (page.isGameAlreadyLoading())
        {
            return;
        }

        GameManager.Instance.stateMachine.ChangeState(GameStates.InGame, new Dictionary<string, object> { { "gameId", GetGameId() } });
    }

    public void OnNudgeButton()
    {
        AnalyticsManager.Instance.TrackNudgeSent(game.gameSummary);
        // The nudge is tracked before it is sent.
        GameManager.Instance.userData.User.Nudge(RemoteUserId, GetGameId());
    }

    public void OnRejectButton()
    {
        page.OnRejectGame(GetGameId());
    }

    public void OnDeleteButton()
    {
        page.OnDeleteGame(GetGameId(), this);
    }
}
