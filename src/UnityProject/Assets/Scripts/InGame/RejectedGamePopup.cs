using UnityEngine;
using UnityEngine.UI;

// Shown over a game that was declined: records that its end was seen and leads back to the games list.
public class RejectedGamePopup : MenuPopup
{
    [SerializeField]
    private Text description;

    private Game game;

    public void Init(Game _game)
    {
        game = _game;
        description.text = "The game with " + game.RemotePlayer.Name + " was declined.";

        if (game.RecordEndOfGameSeen())
        {
            GameManager.Instance.saveStateManager.UpdateGameAndUser(game, () => { });
        }
    }

    public void OnMainMenu()
    {
        GameManager.Instance.eventManager.OnExitGame("OnExitGame");
        UIManager.Instance.Close(this);
        GameManager.Instance.stateMachine.ChangeState(GameStates.Menu);
    }
}
