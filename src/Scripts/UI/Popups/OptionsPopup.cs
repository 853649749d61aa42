/*
 * In-game options popup that leads to the bag, resign, pass, feedback and missions actions. Open
 * shows the missions badge when the objectives manager wants to notify the user and fills any
 * assigned debug fields with user, opponent and game IDs. Bag, resign and pass do nothing while a
 * move is being submitted or after the game is over, and bag and pass also need the local player's
 * turn. Resign and pass show a spinner and save through the save state manager; their success
 * callbacks close the spinner, refresh the in-game page and close the popup. Close also runs
 * UnselectOptionsPopup on the InGamePage through DoIfActive.
 */
using UnityEngine;

public class OptionsPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;

    [SerializeField]
    private GameObject missionsBadge;
    [SerializeField]
    private UnityEngine.UI.Text DebugLocalUser;
    [SerializeField]
    private UnityEngine.UI.Text DebugRemoteUser;
    [SerializeField]
    private UnityEngine.UI.Text DebugGame;

    public void Open()
    {
        background.SetActive(true);
        var user = GameManager.Instance.userData.User;
        missionsBadge.SetActive(user.ObjectivesProgressManager.ShouldNotifyUser);
        
        var game = GameManager.Instance.userData.currentPlayingGame;
        // Debug fields are optional; any that are not assigned are skipped.
        if (DebugLocalUser != null)
        {
            DebugLocalUser.text = "Your User ID: "+game.LocalPlayer.UserId;
        }
        if (DebugRemoteUser != null)
        {
            // While the opponent is a matchmaking placeholder, a question mark is shown in place
            // of its ID.
            if (game.RemotePlayer.IsMatchmakingPlaceholderUser())
            {
                DebugRemoteUser.text = "Opponent User ID: ?";
            }
            else
            {
                DebugRemoteUser.text = "Opponent User ID: " + game.RemotePlayer.UserId;
            }
        }
        if (DebugGame != null)
        {
            DebugGame.text = "v" + CurrentBundleVersion.fullVersion + " Game ID: " + game.GameId;
        }
        
    }

    public void Close()
    {

        UIManager.Instance.DoIfActive( (InGamePage page) => { page.UnselectOptionsPopup(); });

        UIManager.Instance.Close(this);
    }

    public void OnBagButton()
    {
        if (GameManager.Instance.saveStateManager.IsSumbittingMove())
        {
            return;
        }

        var game = GameManager.Instance.userData.currentPlayingGame;
        bool isLocalPlayerTurn = game.CurrentPlayer.IsLocalPlayer;
        if (!isLocalPlayerTurn || game.IsGameOver)
        {
            return;
        }

        // Closes itself first, then asks the in-game page to open the swap popup.
        Close();
        UIManager.Instance.DoIfActive((InGamePage page) => { page.OpenSwapPopup(); });
    }

    public void OnResignButton()
    {
        if (GameManager.Instance.saveStateManager.IsSumbittingMove())
        {
            return;
        }

        var game = GameManager.Instance.userData.currentPlayingGame;
        if (game.IsGameOver)
        {
            return;
        }

        // The resign is applied only after the player confirms; the cancel callback does nothing.
        UIManager.Instance.OpenConfirmationPopup("Resign Game?", "Are you sure you want to resign?", () =>
        {
            UIManager.ShowSpinner();
            var resignGameMove = new ResignGameMove(game.LocalPlayer, false);
            GameManager.Instance.saveStateManager.ApplyMoveAndSave(resignGameMove, game, OnResignSuccess);
        }, () => { });


    }    

    public void OnFeedbackButton()
    {
        Close();
        UIManager.Instance.ShowPopup(MenuPopups.FeedbackPopup);

    }

    public void OnMissionsButton()
    {
        // Missions open only when the manager allows it; otherwise an information popup names the
        // champ level from design information that unlocks them.
        if (GameManager.Instance.userData.User.ObjectivesProgressManager.ShouldShowMissions)
        {
            Close();
            UIManager.Instance.ShowPage(MenuPages.ObjectiveListPage, false);
            UIManager.Instance.DoIfActive((ObjectiveListPage page) => { page.Init(GameManager.Instance.userData.User); });
        }
        else
        {
            UIManager.Instance.OpenInformationPopup("Missions!", "The Missions feature will unlock when you get a Champ to level " + GameManager.Instance.designInformation.objectivesStartLevel, false);
        }
    }

    private void OnResignSuccess()
    {
        UIManager.CloseSpinner();
        UIManager.Instance.DoIfActive( (InGamePage page) => { page.RefreshUI(); });
        Close();
    }    

    public void OnMoreOptionsButton()
    {
        
    }

    public void OnPassTurnButton()
    {
        var game = GameManager.Instance.userData.currentPlayingGame;
        bool isLocalPlayerTurn = game.CurrentPlayer.IsLocalPlayer;
        if (isLocalPlayerTurn && !game.IsGameOver && !GameManager.Instance.saveStateManager.IsSumbittingMove())
        {
            System.Action execute = () => 
            {
                UIManager.ShowSpinner();
                var passMove = new PassMove(game.CurrentPlayer);
                GameManager.Instance.saveStateManager.ApplyMoveAndSave(passMove, game, OnEndTurnSuccess);
            };

            DesignInformation designInfo = GameManager.Instance.designInformation;
            int consecutivePassMoves = game.GetConsecutivePassMoves();
            // For example, with PassesToEndGame 3, one consecutive pass gives the next-to-last
            // warning, two give the last warning, and zero pass at once. Both warnings pass the
            // pass action as the confirm callback, so the pass happens only if the player
            // confirms.
            if (consecutivePassMoves == designInfo.PassesToEndGame - 2)
            {
                UIManager.Instance.OpenConfirmationPopup(designInfo.NextToLastPassTitle, designInfo.NextToLastPassMessage, execute, null);
            }
            else if (consecutivePassMoves == designInfo.PassesToEndGame - 1)
            {
                UIManager.Instance.OpenConfirmationPopup(designInfo.LastPassTitle, designInfo.LastPassMessage, execute, null);
            }
            else
            {
                execute();
            }
        }
    }

    /// <summary>
    /// Does the same for a pass as OnResignSuccess does for a resign.
    /// </summary>
    private void OnEndTurnSuccess()
    {
        UIManager.CloseSpinner();
        UIManager.Instance.DoIfActive((InGamePage page) => { page.RefreshUI(); });
        Close();
    }
}
