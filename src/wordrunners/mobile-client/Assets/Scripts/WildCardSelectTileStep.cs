/*
 * EnterStep clears the pick, fires the undo-turn event and opens the popup on rack-tile selection.
 * UpdateStep runs for each tapped rack tile: it highlights the tile and moves the popup to
 * confirmation, or deselects the tile on a second tap. ExitToNextStep needs a picked tile. It
 * builds a WildCardMove from that tile's rack index, applies and saves it, and redraws the in-game
 * page after the save succeeds.
 */
using UnityEngine;

// The wild card: the player picks a rack tile and it becomes a blank
public class WildCardSelectTileStep : PowerStepBase
{
    private UIRackTile selectedTile;
    private WildCardPopup popup;

    public static string TypeCode
    {
        get { return "WCSTS"; }
    }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();

        selectedTile = null;
        GameManager.Instance.eventManager.OnUndoTurn();

        popup = UIManager.Instance.ShowPopup(MenuPopups.WildCardPopup).GetComponent<WildCardPopup>();
        popup.OpenPopup(champPower);
        popup.GoToSelectRackTile();
    }

    public override void ExitToNextStep()
    {
        base.ExitToNextStep();

        // Requires a tile picked in UpdateStep; selectedTile is only set there.
        selectedTile.Highlight = 0;
        popup.ClosePopup();
        popup = null;

        Game game = GameManager.Instance.userData.currentPlayingGame;
        // " " is the letter the move gives the tile at this rack index.
        WildCardMove move = new WildCardMove(powerNumber, selectedTile.rackIndex, game.CurrentPlayer, " ");
        GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, OnSaveSuccess);

        selectedTile = null;
    }

    public override void ExitToPreviousStep()
    {
        // Backing out before any tap leaves no tile, so the highlight is cleared only if one was
        // picked.
        if (selectedTile)
        {
            selectedTile.Highlight = 0;
        }

        base.ExitToPreviousStep();

        selectedTile = null;
        popup = null;
    }

    public override void UpdateStep()
    {
        UIRackTile rackTile = PowerUtils.GetCurrentRackTileTapped();
        if (rackTile == null)
        {
            return;
        }

        // Tapping the highlighted tile again clears the pick and returns the popup to tile
        // selection; tapping another tile moves the highlight to it.
        if (selectedTile != null)
        {
            selectedTile.Highlight = 0;

            if (rackTile == selectedTile)
            {
                selectedTile = null;
                popup.GoToSelectRackTile();
                return;
            }
        }

        selectedTile = rackTile;
        selectedTile.Highlight = 1;

        popup.GoToConfirmation(selectedTile.Letter);
    }

    private void OnSaveSuccess()
    {
        // The page is refreshed only if an InGamePage is active when the save finishes.
        UIManager.Instance.DoIfActive<InGamePage>(page =>
        {
            page.RefreshUI();
        });
    }
}
