using UnityEngine;

public class MeteorSelectTileStep : PowerStepBase
{
    // Inspector variables

    // Public variables
    public static string TypeCode { get { return "MSTS"; } }

    // Private variables
    private MeteorPowerPopup popup;
    private bool isStateActive = false;
    private BoardTile selectedTile = null;

    // Getters

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();
        isStateActive = true;
        popup = UIManager.Instance.ShowPopup(MenuPopups.MeteorPowerPopup).GetComponent<MeteorPowerPopup>();
        popup.OpenPopup(champPower);
        selectedTile = null;
    }

    public override void ExitToNextStep()
    {
        isStateActive = false;
        popup.ClosePopup();
        popup = null;
        base.ExitToNextStep();
    }

    public override void ExitToPreviousStep()
    {
        isStateActive = false;
        base.ExitToPreviousStep();
    }

    public override void UpdateStep()
    {
        if (isStateActive)
        {
            if (Input.touchCount > 0 &&
            Input.touches[0].phase == TouchPhase.Began)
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
            BoardTile tile = hit.collider.gameObject.GetComponent<BoardTile>();

            if (selectedTile == null && tile != null && tile.boardType != SpecialBoardTileType.MR)
            {
                selectedTile = tile;
                Game currPlaying = GameManager.Instance.userData.currentPlayingGame;
                MeteorMove move = new MeteorMove(powerNumber, tile.row, tile.column, currPlaying.CurrentPlayer);
                GameManager.Instance.saveStateManager.ApplyMoveAndSave(
                move,
                currPlaying,
                OnSaveSuccess);
            }
        }
    }

    private void OnSaveSuccess()
    {
        UIManager.Instance.DoIfActive<InGamePage>((InGamePage page) =>
        {
            page.RefreshUI();
        });
        champPower.NextStep();
    }
}
