/*
 * Final morph-letter step. Entering switches the already open morph popup to letter selection.
 * Leaving forward builds a MorphLetterMove for the chosen tile and letter, saves it, and closes
 * the popup.
 */
using UnityEngine;

public class MorphLetterSelect : PowerStepBase
{
    // Inspector variables
    [SerializeField]
    private LetterTile letterTilePrefab;

    // Public variables
    public static string TypeCode { get { return "MLSel"; } }

    // Private variables

    // Getters

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();
        // GetActivePopup needs the popup shown by the start step to still be open, because this
        // step does not open it.
        MorphLetterPopup popup = UIManager.Instance.GetActivePopup(MenuPopups.MorphLetterPopup).GetComponent<MorphLetterPopup>();
        popup.GoToLetterSelect();
    }

    public override void ExitToNextStep()
    {
        BoardTile selectedTile = (champPower as MorphLetter).selectedTile.boardTile;
        int row = selectedTile.row;
        int column = selectedTile.column;
        string orLetter = selectedTile.Letter;
        string newLetter = (champPower as MorphLetter).letterToMorphWith;
        Game currGame = GameManager.Instance.userData.currentPlayingGame;
        // The move takes the tile's position, its current letter, the replacement letter and the
        // current player, all read before the move is applied.
        MorphLetterMove move = new MorphLetterMove(powerNumber, selectedTile.row, selectedTile.column, selectedTile.Letter,
            (champPower as MorphLetter).letterToMorphWith, currGame.CurrentPlayer);
        GameManager.Instance.saveStateManager.ApplyMoveAndSave(
            move,
            currGame,
            OnSaveSuccess
            );
        base.ExitToNextStep();
        UIManager.Instance.ClosePopup(MenuPopups.MorphLetterPopup);
    }

    private void OnSaveSuccess()
    {
        // Once the save reports success, the in-game page is refreshed, but only if that page is
        // active.
        UIManager.Instance.DoIfActive<InGamePage>((InGamePage page) =>
        {
            page.RefreshUI();
        });
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
    }
}
