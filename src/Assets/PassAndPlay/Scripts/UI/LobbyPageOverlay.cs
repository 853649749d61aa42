/*
 * Shows the pre-match face-off card for the local and remote players. On Play it commits the game
 * to the save service and switches the state machine to the online game view. The game comes from
 * the LocalGame given to InitOverlayWithGame, or from the user's pending game when that was null,
 * and the same choice decides whether Play adds a new game or updates an existing one. For new
 * games and accepted smart matches where the local player has a user, Play also grants the
 * configured start reward and records start objectives and analytics.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LobbyPageOverlay : MonoBehaviour
{
    [SerializeField] private Image localProfileIcon;
    [SerializeField] private Text localProfileName;
    [SerializeField] private Image localProfileHeroIcon;
    [SerializeField] private Text localProfileHeroName;
    [SerializeField] private Text localProfileAvgScore;
    [SerializeField] private Image localProfileHeroPowerTile1;
    [SerializeField] private Image localProfileHeroPowerTile2;
    [SerializeField] private Image localProfileHeroPowerTile3;
    [SerializeField] private Image localProfileHeroPower1;
    [SerializeField] private Image localProfileHeroPower2;
    [SerializeField] private Image localProfileHeroPower3;

    [SerializeField] private Image remoteProfileIcon;
    [SerializeField] private Text remoteProfileName;
    [SerializeField] private Image remoteProfileHeroIcon;
    [SerializeField] private Text remoteProfileHeroName;
    [SerializeField] private Text remoteProfileAvgScore;
    [SerializeField] private Image remoteProfileHeroPowerTile1;
    [SerializeField] private Image remoteProfileHeroPowerTile2;
    [SerializeField] private Image remoteProfileHeroPowerTile3;
    [SerializeField] private Image remoteProfileHeroPower1;
    [SerializeField] private Image remoteProfileHeroPower2;
    [SerializeField] private Image remoteProfileHeroPower3;

    [SerializeField] private Text unknownRemoteProfileName;
    [SerializeField] private Text unknownRemoteProfileAvgScore;
    [SerializeField] private GameObject knownRemotePlayer;
    [SerializeField] private GameObject unknownRemotePlayer;
    
    [SerializeField] private GameObject backButton;

    /// <summary>
    /// Game supplied by InitOverlayWithGame; null selects the pending game and the new-game path in
    /// OnPlayButton.
    /// </summary>
    private LocalGame gameRef;

    public void InitOverlayWithGame(LocalGame _game)
    {
        gameRef = _game;
        UpdateUI(GetGame());
    }

    /// <summary>
    /// Back only hides the overlay; the game is neither saved nor discarded.
    /// </summary>
    public void OnBackButton()
    {
        this.gameObject.SetActive(false);
    }

    private Game GetGame()
    {
        if (gameRef == null)
            return GameManager.Instance.userData.pendingGame;

        return gameRef.gameDetail;
    }

    /// <summary>
    /// Saves the game, and the game view is opened from the save callbacks. The reward, objective
    /// and analytics steps further down run right after the save call is made and do not wait for
    /// its callback.
    /// </summary>
    public void OnPlayButton()
    {
        Game game = GetGame();

        if (game.LocalPlayer.Champ == ChampManager.Instance.UnknownChamp)
        {
            //Eating the button press if the local player is playing the unknown champ
            return;
        }

        if (game.LocalPlayer.HasUser)
        {
            game.LocalPlayer.User.Stats.RegisterGameParticipated(game); //don't increment if simulated user
        }
        // The local player's letter bag is refreshed before the game is saved.
        game.UpdateLetterBagForLocalPlayer();


        UIManager.ShowSpinner();

        bool isOnlineGameInitiator = false;

        if (gameRef == null)
        {
            // A new game is added. On response, the game-started event receives the save response
            // before the view opens with the newGame, gameId and firstView entries. Exceptions
            // raised in that callback are logged and then rethrown.
            GameManager.Instance.saveStateManager.AddGame(game, delegate (string _reponse)
            {
                UIManager.CloseSpinner();

                try
                {
                    GameManager.Instance.eventManager.OnGameStarted.Invoke(_reponse);
                    GameManager.Instance.stateMachine.ChangeState(GameStates.OnlineGameView, new System.Collections.Generic.Dictionary<string, object>()
                    {
                        {"newGame", true},
                        {"gameId", game.GameId},
                        {"firstView", true}
                    });
                }
                catch (Exception ex)
                {
                    BLLogger.LogException(ex);
                    throw ex;
                }
            });


            //New game, set as game initiator:
            if (game.LocalPlayer.HasUser)
            {
                isOnlineGameInitiator = true;
            }
        }
        else
        {
            // An existing game is saved together with the user, and OnGameUpdateSuccess then opens
            // the view.
            GameManager.Instance.saveStateManager.UpdateGameAndUser(game, OnGameUpdateSuccess);

            if (game.GameStartMode == GameStartMode.SmartMatch)
            {
                //Accepting a smart match counts as initiating the game
                if (game.LocalPlayer.HasUser)
                {
                    isOnlineGameInitiator = true;
                }
            }
            else
            {
                // Every start mode other than SmartMatch is tracked as joining a match.
                AnalyticsManager.Instance.TrackJoinMatch(game, game.GameStartMode.ToString());
            }
        }

        if (isOnlineGameInitiator)
        {
            //Register start game reward here
            if (GameManager.Instance.designInformation.configuredRewards.ContainsKey("StartGame"))
            {
                // The reward is granted only when a "StartGame" entry is configured. It is added
                // in the context of the local champ and shown as doobers spawned from the bottom
                // of the screen.
                ItemGroup itemGroup = GameManager.Instance.designInformation.configuredRewards["StartGame"];
                game.LocalPlayer.User.AddItemGroup(new AddItemContext(game.LocalPlayer.Champ), itemGroup, 1);
                UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(itemGroup, 1);
            }

            //Register objectives:
            ObjectiveEvents.RegisterStartGameEvent(game.LocalPlayer.Skin, game.RemotePlayer.Name);


            //Track starting an online gameplay event if it is initiated
            AnalyticsManager.Instance.TrackInitiateMatch(game, game.GameStartMode.ToString());
        }
    }
        
    /// <summary>
    /// Puts gameRef into the view parameters before clearing the field, so the game view still
    /// receives the game.
    /// </summary>
    private void OnGameUpdateSuccess()
    {
        UIManager.CloseSpinner();
        GameManager.Instance.stateMachine.ChangeState(GameStates.OnlineGameView, new System.Collections.Generic.Dictionary<string, object>()
            {
                {"gameRef", gameRef},
                {"firstView", true}
            });
        gameRef = null;
    }

    /// <summary>
    /// Fills the local side from the user's equipped skin for the local champ, rather than from the
    /// skin stored on the game's player. The remote side becomes either a mystery card for the
    /// unknown champ or a full card built from the remote user's summary.
    /// </summary>
    private void UpdateUI(Game game)
    {
        //Local Player Info:
        TileVisuals localTileVisual = game.LocalPlayer.TileVisuals;
        TileVisuals opponentTileVisual = game.RemotePlayer.TileVisuals;
        Champ localContestant = game.LocalPlayer.Champ;
        
        Skin localSkin = GameManager.Instance.userData.userDetails.GetEquippedSkin(localContestant);

        localProfileName.text = game.LocalPlayer.Name;
        localProfileHeroIcon.sprite = localSkin.Icon;
        localProfileHeroName.text = game.LocalPlayer.Champ.champName;
        // All three power tiles share the player's tile sprite. A power icon is assigned only when
        // a power exists at that index, and the tile for a missing power is hidden.
        localProfileHeroPowerTile1.sprite = localTileVisual.TileImage.Sprite;
        localProfileHeroPowerTile2.sprite = localTileVisual.TileImage.Sprite;
        localProfileHeroPowerTile3.sprite = localTileVisual.TileImage.Sprite;

        if (localContestant.GetPower(0) != null)
        {
            localProfileHeroPower1.sprite = localContestant.GetPowerIcon(0);
        }

        if (localContestant.GetPower(1) != null)
        {
            localProfileHeroPower2.sprite = localContestant.GetPowerIcon(1);
        }

        if (localContestant.GetPower(2) != null)
        {
            localProfileHeroPower3.sprite = localContestant.GetPowerIcon(2);
        }

        localProfileHeroPowerTile1.gameObject.SetActive(localContestant.GetPower(0) != null);
        localProfileHeroPowerTile2.gameObject.SetActive(localContestant.GetPower(1) != null);
        localProfileHeroPowerTile3.gameObject.SetActive(localContestant.GetPower(2) != null);

        //Remote Player Info
        if (game.RemotePlayer.Champ == ChampManager.Instance.UnknownChamp)
        {
            //mystery opponent
            unknownRemotePlayer.SetActive(true);
            knownRemotePlayer.SetActive(false);

            unknownRemoteProfileName.text = game.RemotePlayer.Name;
            // A mystery opponent always shows an average score of "0".
            unknownRemoteProfileAvgScore.text = "0";
        }
        else
        {
            //known opponent
            remoteProfileName.text = game.RemotePlayer.Name;
            unknownRemotePlayer.SetActive(false);
            knownRemotePlayer.SetActive(true);

            UserSummary remoteUserDetail = GameManager.Instance.userData.GetUserSummary(game.RemotePlayer.UserId);
            Champ remoteContestant = game.RemotePlayer.Champ;
            // The remote skin comes from the remote user's summary when one is found, otherwise
            // from the skin recorded on the game's remote player.
            Skin remoteSkin = remoteUserDetail != null ? remoteUserDetail.GetSkin(game.RemotePlayer.Champ.ChampId) : game.RemotePlayer.Skin;

            remoteProfileHeroIcon.sprite = remoteSkin.Icon;
            remoteProfileHeroName.text = game.RemotePlayer.Champ.champName;
            remoteProfileHeroPowerTile1.sprite = opponentTileVisual.TileImage.Sprite;
            remoteProfileHeroPowerTile2.sprite = opponentTileVisual.TileImage.Sprite;
            remoteProfileHeroPowerTile3.sprite = opponentTileVisual.TileImage.Sprite;

            if (remoteContestant.GetPower(0) != null)
            {
                remoteProfileHeroPower1.sprite = remoteContestant.GetPowerIcon(0);
            }

            if (remoteContestant.GetPower(1) != null)
            {
                remoteProfileHeroPower2.sprite = remoteContestant.GetPowerIcon(1);
            }

            if (remoteContestant.GetPower(2) != null)
            {
                remoteProfileHeroPower3.sprite = remoteContestant.GetPowerIcon(2);
            }

            remoteProfileHeroPowerTile1.gameObject.SetActive(remoteContestant.GetPower(0) != null);
            remoteProfileHeroPowerTile2.gameObject.SetActive(remoteContestant.GetPower(1) != null);
            remoteProfileHeroPowerTile3.gameObject.SetActive(remoteContestant.GetPower(2) != null);
        }
    }

    public void HideBackButton()
    {
        backButton.SetActive(false);
    }
}
