/*
 * Single step that applies a pass-turn-for-points move as soon as it is entered. It leaves forward
 * only from the save's success callback, after refreshing the in-game page.
 */
using UnityEngine;
using SimpleJSON;

public class PassTurnForPointsStep : PowerStepBase
{
    // Public variables
    public static string TypeCode { get { return "PTFPS"; } }

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        // Any tiles the player has already proposed are taken back through the page's undo handler
        // before the move is applied, and only when that page is active.
        if (GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.Rack.HasProposedAnything())
        {
            UIManager.Instance.DoIfActive<InGamePage>((InGamePage page) =>
            {
                page.OnUndoButton();
            });
        }
        base.EnterStep();
        Game currGame = GameManager.Instance.userData.currentPlayingGame;
        PassTurnForPointsMove move = new PassTurnForPointsMove(powerNumber, (champPower as PassTurnForPointsPower).Points,
            currGame.CurrentPlayer);
        GameManager.Instance.saveStateManager.ApplyMoveAndSave(
                move,
                currGame,
                OnSaveSuccess);
    }

    private void OnSaveSuccess()
    {
        UIManager.Instance.DoIfActive<InGamePage>((InGamePage page) =>
        {
            page.RefreshUI();
        });
        // The step exits here rather than in EnterStep, so it stays current until the save
        // succeeds.
        ExitToNextStep();
    }

    public override void ExitToNextStep()
    {
        base.ExitToNextStep();
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
    }
}
