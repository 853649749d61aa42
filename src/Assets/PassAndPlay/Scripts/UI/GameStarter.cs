using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Starts the game that the lobby prepared, as the lobby's Play button does: StartPendingGame sends the new game
// (UserData.pendingGame) to the server once both racks are dealt, StartGame joins an existing one (a claimed
// SmartMatch or an accepted challenge); then the game's board opens. The caller may have shown the spinner already.
public class GameStarter
{
    private static GameStarter instance;

    public static GameStarter Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameStarter();
            }
            return instance;
        }
    }

    // Fails while the local player has no champ chosen (the lobby's Play button eats that press).
    public void StartPendingGame(Action onSuccess, Action onFailure)
    {
        Game game = GameManager.Instance.userData.pendingGame;
        if (game.LocalPlayer.Champ == ChampManager.Instance.UnknownChamp)
        {
            onFailure();
            return;
        }

        UIManager.ShowSpinner();
        UIManager.Instance.StartCoroutine(AddGameWhenRacksAreDealt(game, onSuccess));
    }

    public void StartGame(LocalGame gameRef, Action onSuccess, Action onFailure)
    {
        Game game = gameRef.gameDetail;
        if (game.LocalPlayer.Champ == ChampManager.Instance.UnknownChamp)
        {
            onFailure();
            return;
        }

        UIManager.ShowSpinner();
        OnPlay(game);
        GameManager.Instance.saveStateManager.UpdateGameAndUser(game, () =>
        {
            UIManager.CloseSpinner();
            GameManager.Instance.stateMachine.ChangeState(GameStates.InGame, new Dictionary<string, object>()
            {
                {"gameRef", gameRef},
                {"firstView", true}
            });
            onSuccess?.Invoke();
        });

        if (game.GameStartMode == GameStartMode.SmartMatch)
        {
            // Accepting a smart match counts as initiating the game
            if (game.LocalPlayer.HasUser)
            {
                OnGameInitiated(game);
            }
        }
        else
        {
            AnalyticsManager.Instance.TrackJoinMatch(game, game.GameStartMode.ToString());
        }
    }

    private IEnumerator AddGameWhenRacksAreDealt(Game game, Action onSuccess)
    {
        yield return new WaitUntil(() => game.LocalPlayer.IsRackReady && game.RemotePlayer.IsRackReady);

        OnPlay(game);
        GameManager.Instance.saveStateManager.AddGame(game, (string gameId) =>
        {
            UIManager.CloseSpinner();
            GameManager.Instance.eventManager.OnGameStarted.Invoke(gameId);
            GameManager.Instance.stateMachine.ChangeState(GameStates.InGame, new Dictionary<string, object>()
            {
                {"newGame", true},
                {"gameId", game.GameId},
                {"firstView", true}
            });
            onSuccess?.Invoke();
        });

        if (game.LocalPlayer.HasUser)
        {
            OnGameInitiated(game);
        }
    }

    private void OnPlay(Game game)
    {
        if (game.LocalPlayer.HasUser)
        {
            game.LocalPlayer.User.Stats.RegisterGameParticipated(game);
        }
        game.UpdateLetterBagForLocalPlayer();
    }

    private void OnGameInitiated(Game game)
    {
        if (GameManager.Instance.designInformation.configuredRewards.ContainsKey("StartGame"))
        {
            ItemGroup itemGroup = GameManager.Instance.designInformation.configuredRewards["StartGame"];
            game.LocalPlayer.User.AddItemGroup(new AddItemContext(game.LocalPlayer.Champ), itemGroup, 1);
            UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(itemGroup, 1);
        }

        ObjectiveEvents.RegisterStartGameEvent(game.LocalPlayer.Skin, game.RemotePlayer.Name);

        AnalyticsManager.Instance.TrackInitiateMatch(game, game.GameStartMode.ToString());
    }
}
