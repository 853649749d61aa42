/*
 * Asks the player to confirm a bonus highlight. Confirming applies and saves a BonusHighlightMove;
 * cancelling returns to the power's previous step. After the save, any letters proposed from the
 * rack are undone, the in-game page is refreshed and the step exits.
 */
using UnityEngine;

public class BonusHighlightStep  : PowerStepBase {

    public static string TypeCode
    {
        get { return "BHS"; }
    }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();

        UIManager.Instance.OpenConfirmationPopup("Bonus Highlight", this.champPower.Description, this.AddHighlightEffect, this.champPower.PreviousStep);
    }

    private void AddHighlightEffect()
    {
        Game game = GameManager.Instance.userData.currentPlayingGame;

        BonusHighlightMove move = new BonusHighlightMove(this.powerNumber, game.CurrentPlayer);
        GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, this.OnSaveSuccess);
    }

    private void OnSaveSuccess()
    {
        // The undo happens before the refresh, and only when the rack has something proposed.
        if (GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.Rack.HasProposedAnything())
        {
            UIManager.Instance.DoIfActive<InGamePage>((page) =>
            {
                page.OnUndoButton();
            });
        }
        UIManager.Instance.DoIfActive<InGamePage>((page) =>
        {
            page.RefreshUI();
        });
        this.ExitToNextStep();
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
