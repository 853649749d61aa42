using UnityEngine;
using UnityEngine.UI;

// Another player invited us to a game: accept goes to the lobby to pick a champ, reject declines it on the server.
public class AcceptRejectGamePopup : MenuPopup
{
    [SerializeField]
    private Text description;

    private LocalGame game;

    public void Init(LocalGame _game)
    {
        game = _game;
        description.text = game.gameSummary.RemotePlayer.Name + " wants to play a game with you!";
    }

    public void OnAccept()
    {
        UIManager.Instance.Close(this);
        UIManager.Instance.ShowWithArgs<LobbyPage>(delegate (LobbyPage page)
        {
            page.Show(game);
        });
    }

    public void OnReject()
    {
        UIManager.ShowSpinner();
        AnalyticsManager.Instance.TrackRejectMatch(game.gameSummary);

        FirebaseFunctionsManager.RejectGame(
            game.gameId,
            GameManager.Instance.userData.User.DisplayName,
            () =>
            {
                UIManager.CloseSpinner();
                UIManager.Instance.Close(this);
                UIManager.Instance.DoIfActive<MainPage>(delegate (MainPage page)
                {
                    page.setIsGameAlreadyLoading(false);
                });
                GameManager.Instance.stateMachine.ChangeState(GameStates.Menu);
            },
            fail =>
            {
                UIManager.CloseSpinner();
                UIManager.Instance.OpenInformationPopup("Can't reject!", fail.ToString());
            },
            error =>
            {
                UIManager.CloseSpinner();
                UIManager.Instance.OpenInformationPopup("Failed to reject!", error);
            },
            3
        );
    }
}
