/*
 * Board-tile picking step for the morph-letter power. While active, it watches for a new touch
 * outside the UI and raycasts from the board camera. When the ray hits a letter tile, it records
 * the tile, its row and column words and the tile's position in each, then advances the power.
 * Leaving forward copies these values into the MorphLetter power; leaving back resets them and
 * closes the popup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MorphLetterTileSelect : PowerStepBase
{
    // Inspector variables

    // Public variables
    public static string TypeCode { get { return "MLTS"; } }

    // Private variables
    private bool isStateActive = false;
    private LetterTile selectedTile = null;
    private BoardWord rowWord = null;
    private BoardWord columnWord = null;
    private int rowWordIndex = -1;
    private int columnWordIndex = -1;

    // Getters

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();
        // UpdateStep acts only while this flag is set, so touches are ignored once either exit has
        // run.
        isStateActive = true;
        MorphLetterPopup popup = UIManager.Instance.GetActivePopup(MenuPopups.MorphLetterPopup).GetComponent<MorphLetterPopup>();
        popup.GoToTileSelect();
    }

    public override void ExitToNextStep()
    {
        base.ExitToNextStep();
        isStateActive = false;
        (champPower as MorphLetter).selectedTile = selectedTile;
        (champPower as MorphLetter).rowWord = rowWord;
        (champPower as MorphLetter).columnWord = columnWord;
        (champPower as MorphLetter).rowIndex = rowWordIndex;
        (champPower as MorphLetter).columnIndex = columnWordIndex;
        // Only the local tile reference is cleared here. The words and indexes keep their values
        // until the next tap or a backward exit.
        selectedTile = null;
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
        isStateActive = false;
        selectedTile = null;
        rowWord = null;
        columnWord = null;
        rowWordIndex = -1;
        columnWordIndex = -1;
        UIManager.Instance.ClosePopup(MenuPopups.MorphLetterPopup);
    }

    public override void UpdateStep()
    {
        if (isStateActive)
        {
            // Only the first touch counts, and only in the frame it begins. A touch over a UI
            // element, such as the popup, is skipped so it does not also pick a board tile.
            if (Input.touchCount > 0 &&
            Input.touches[0].phase == TouchPhase.Began &&
            !EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId))
            {
                CheckForBoardTile(Input.touches[0].position);
            }
        }
    }

    // Other methods
    private void CheckForBoardTile(Vector3 pos)
    {
        // The camera used for the touch position
        Ray ray = BoardMechanic.Instance.boardVisualCreation.BoardCamera.boardCam.ScreenPointToRay(pos);

        // Raycast forwards from that point
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {

            // Check if the raycast hit Board Tile
            LetterTile tile = hit.collider.gameObject.GetComponent<LetterTile>();

            if (tile != null)
            {
                selectedTile = tile;
                Game currGame = GameManager.Instance.userData.currentPlayingGame;
                rowWord = currGame.getRowWordAt(selectedTile.row, selectedTile.column);
                columnWord = currGame.getColWordAt(selectedTile.row, selectedTile.column);
                // Each index is the tile's offset from its word's first cell: a tile in column 7
                // of a row word spanning columns 5 to 9 gives 2.
                rowWordIndex = selectedTile.column - rowWord.range.min;
                columnWordIndex = selectedTile.row - columnWord.range.min;
                (champPower as MorphLetter).rowWord = rowWord;
                champPower.NextStep();
            }
        }
    }
}
