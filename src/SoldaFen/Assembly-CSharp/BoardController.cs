/*
 * Handles placing letter tiles from the rack onto the board during the local player's turn. A
 * dropped rack tile is traced through the board camera to the nearest empty board tile. A new
 * LetterTile is then created there, linked both ways with the BoardTile, recorded as a proposed
 * move on the local rack, and animated from the drop point. playedLetters tracks the tiles placed
 * this turn: undo destroys them, while a played turn only forgets them. A drop that misses, lands
 * over an occluding UI element or hits an MR tile is sent back to the rack instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

//script responsible for interaction with the board (mainly adding tiles and playing moves)
public class BoardController : MonoBehaviour {

    [SerializeField] Camera rackCamera;
    [SerializeField] Camera backgroundCamera;

    BoardVisualCreation boardVisual;

    /// <summary>
    /// Tiles the local player has put on the board this turn and not yet committed. Tiles picked
    /// back up or whose blank popup was cancelled are removed from it.
    /// </summary>
    private List<LetterTile> playedLetters;

    // Use this for initialization
    void Start(){
        // The list must exist before the event handlers below can fire, since each of them reads
        // or changes it.
        playedLetters = new List<LetterTile>();
        
        GameManager.Instance.eventManager.OnBoardLetterTilePressed += OnBoardLetterTilePressed;
        GameManager.Instance.eventManager.OnRackTileDropped += DropLetterOnBoard;
		GameManager.Instance.eventManager.OnEnterGame += OnEnterGame;

        GameManager.Instance.eventManager.OnBlankPopupCanceled += OnBlankPopupCanceled;
    }

	/// <summary>
	/// Entering a game starts with no pending tiles from a previous game.
	/// </summary>
	private void OnEnterGame(LocalGame _game) {
        playedLetters.Clear();
	}

    /// <summary>
    /// Unlinks each pending tile from its board square and raises OnRevertLetterTileToRack before
    /// destroying it, so listeners still get the live tile. The list is cleared afterwards, so a
    /// second undo does nothing.
    /// </summary>
    public void OnUndoTurn()
    {
        if (playedLetters.Count > 0) {
            UIUtils.StartCoroutineHF(this, WaitForTileAnim());
        }
        for (int i = 0; i < playedLetters.Count; i++) {
            playedLetters[i].UnlinkWithBoardTile();
            GameManager.Instance.eventManager.OnRevertLetterTileToRack(playedLetters[i]);
            Destroy(playedLetters[i].gameObject);
        }
        playedLetters.Clear();
    }
    
    /// <summary>
    /// The tiles stay on the board as committed letters; only the tracking is dropped, so a later
    /// undo cannot remove them.
    /// </summary>
    public void OnTurnPlayed() {
        playedLetters.Clear();
    }

    public void InitWithCamera(BoardVisualCreation _boardVisual) {
        boardVisual = _boardVisual;
    }

    /// <summary>
    /// A pressed board tile is being picked up again, so it stops counting as placed this turn. The
    /// camera is locked so the drag does not pan the board.
    /// </summary>
    void OnBoardLetterTilePressed(LetterTile _pressedTile) {
        playedLetters.Remove(_pressedTile);
        boardVisual.LockCamera = true;
    }
    
    private void OnBlankPopupCanceled(LetterTile _tile) {
        playedLetters.Remove(_tile);
        Destroy(_tile.gameObject);
    }
    
    /// <summary>
    /// Raises the revert event, removes the proposed letter for this rack index, unlocks the camera
    /// that a board pickup may have locked, and refreshes the move text, play button and undo
    /// state.
    /// </summary>
    private void RevertUIRackTileToRack(UIRackTile _rackTile)
    {
        UIUtils.StartCoroutineHF(this, WaitForTileAnim());

        SoundManager.PlaySoundForTrigger(SoundEffectTrigger.LetterPlacedOnRack);
        GameManager.Instance.eventManager.OnRevertUIRackTileToRack(_rackTile);
        GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Rack.RemoveProposedLetter(_rackTile.rackIndex);
        boardVisual.LockCamera = false;

        UIManager.Instance.DoIfActive<InGamePage>(page =>
        {
            page.UpdateLastMoveText(GameManager.Instance.userData.currentPlayingGame);
            page.UpdatePlayButton(GameManager.Instance.userData.currentPlayingGame);
            page.UpdateCanUndo(GameManager.Instance.userData.currentPlayingGame);
        });
    }

    IEnumerator WaitForTileAnim()
    {
        yield return new WaitForSeconds(boardVisual.BoardRack.GetTileRevertTime());
    }

    /// <summary>
    /// Maps the world hit point to fractional grid coordinates and returns the empty tile with the
    /// smallest squared distance. The board is treated as centred on the origin with one unit per
    /// tile and rows growing downward, hence the negated y. For example, on a 15x15 board a hit at
    /// (0, 0) maps to (7, 7), the centre tile. Returns null only when every tile is occupied.
    /// </summary>
    BoardTile FindBestEmptyLocationForTile(Vector3 hit)
    {
        BoardTile bestBoardTile = null;
        // Starting value larger than any squared distance on the board, so the first empty tile
        // always wins.
        float bestDist = 100000000000;

        float xHit = hit.x + (boardVisual.matrixWidth - 1) / 2;
        float yHit = -hit.y + (boardVisual.matrixHeight - 1) / 2;

        for (int i = 0; i < boardVisual.matrixHeight; ++i)
        {
            for (int j = 0; j < boardVisual.matrixWidth; ++j)
            {
                if (boardVisual.gameBoard[i][j].letterTileRef == null)
                {
                    float dist = (xHit - j) * (xHit - j) + (yHit - i) * (yHit - i);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        bestBoardTile = boardVisual.gameBoard[i][j];
                    }
                }
            }
        }

        return bestBoardTile;
    }

    //triggered by the OnRackTileDropped event, the letter drop method verifies if the "drop" was done on the playboard; if that is true, a new move is created and unity instantiation methods are called to add a new tile to the board
    private void DropLetterOnBoard(UIRackTile _rackTile)
    {
        // The ray parameter -origin.z / direction.z gives the point where the ray crosses the z =
        // 0 board plane. For example, an origin at z = -10 with direction z = 1 gives t = 10.
        void ActionOnTileDrop()
        {
            Ray ray = boardVisual.BoardCamera.boardCam.ScreenPointToRay(_rackTile.transform.position);
            Vector3 hitPos = ray.GetPoint(-ray.origin.z / ray.direction.z);

            BoardTile nearestTile = FindBestEmptyLocationForTile(hitPos);
            // The nearest empty tile is chosen before the MR check, so a drop closest to an MR
            // tile is rejected rather than moved to the next empty tile.
            if (nearestTile != null && nearestTile.boardType == SpecialBoardTileType.MR)
            {
                RevertUIRackTileToRack(_rackTile);
                return;
            }

            //verifies if the cast brought any new information
            if (nearestTile != null)
            {
                MoveLetterToBoard(_rackTile.Letter, _rackTile.rackIndex, nearestTile.row, nearestTile.column);
                
                LetterTile boardTile = boardVisual.gameBoard[nearestTile.row][nearestTile.column].letterTileRef;
                Vector3 initPos = boardTile.transform.position;
                // The new tile is moved back to the drop point and then animated to its square, so
                // it appears to slide from where the finger released it.
                boardTile.transform.position = new Vector3(hitPos.x, hitPos.y, initPos.z);

                Vector3 finalScale = boardTile.transform.localScale;
                Vector3 pressed = _rackTile.GetPressedScale();
                Vector3 unpressed = _rackTile.GetUnpressedScale();
                // The tile starts at the dragged (pressed) size relative to its board size. For
                // example, pressed 1.2 over unpressed 1.0 starts the tile at 1.2 times its final
                // scale, then shrinks it to the final scale over 0.07 seconds.
                Vector3 relativeScale = new Vector3(pressed.x / unpressed.x, pressed.y / unpressed.y, pressed.z / unpressed.z);
                boardTile.transform.localScale = new Vector3(finalScale.x * relativeScale.x, finalScale.y * relativeScale.y, finalScale.z * relativeScale.z);

                UIUtils.StartCoroutineHF(boardTile, UIUtils.MoveObjectTo(boardTile.gameObject, initPos, 0.07f));
                UIUtils.StartCoroutineHF(boardTile, UIUtils.ScaleObject(boardTile.gameObject, finalScale, 0.07f));


                // The rack stops tracking the drag before the rack UI tile is destroyed, since the
                // board tile now replaces it.
                boardVisual.BoardRack.ResetDraggedTile();
                Destroy(_rackTile.gameObject);

                User user = GameManager.Instance.userData.User;
                if (user.TutState == User.TutorialUXState.tutorialLetterPlaced) {
                    user.TrackTutorialUXState();
                }
            }
            else
            {
                RevertUIRackTileToRack(_rackTile);
            }
        }

        // A forced return, or a pointer over one of the in-game page's board occluders, sends the
        // tile back without checking the board.
        if (_rackTile.forceRackReturn || IsPointerOverUI())
        {
            RevertUIRackTileToRack(_rackTile);
            return;
        }
        else
        {
            ActionOnTileDrop();
        }
    }

    /// <summary>
    /// Public entry point that places a letter at an exact row and column. The new tile is pushed
    /// toward the camera by 0.2 of the square's world z-scale so it draws above the square. It is
    /// linked both ways with the square and added to playedLetters, and its position is added to
    /// the rack's proposed move under rackIndex.
    /// </summary>
    public void MoveLetterToBoard(string letter, int rackIndex, int row, int column)
    {
        BoardTile suitableLocation = boardVisual.gameBoard[row][column];

        LetterTile moveLetter = Instantiate(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Skin.LetterTile);

        Vector3 posOffsetForZ = new Vector3(suitableLocation.gameObject.transform.position.x, suitableLocation.gameObject.transform.position.y, suitableLocation.gameObject.transform.position.z - 0.2f * suitableLocation.gameObject.transform.lossyScale.z);
        moveLetter.transform.position = posOffsetForZ;
        moveLetter.rackIndex = rackIndex;
        moveLetter.SetLetter(letter, suitableLocation.row, suitableLocation.column, false);
        moveLetter.SetPlayerNumber(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.PlayerNumber);

        if (GameManager.Instance.userData.currentPlayingGame != null)
        {
            GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Rack.addProposedMove(rackIndex, new Tuple<int, int>(moveLetter.row, moveLetter.column));
        }
        boardVisual.SetParentToGameObject(moveLetter.gameObject);
        moveLetter.LinkWithBoardTile(suitableLocation);
        suitableLocation.LinkWithLetterTile(moveLetter);
        playedLetters.Add(moveLetter);
        boardVisual.LockCamera = false;

        boardVisual.LetterDroppedOnBoard(moveLetter.transform.position);

        UIManager.Instance.DoIfActive<InGamePage>(page =>
        {
            page.UpdateLastMoveText(GameManager.Instance.userData.currentPlayingGame);
            page.UpdatePlayButton(GameManager.Instance.userData.currentPlayingGame);
            page.UpdateCanUndo(GameManager.Instance.userData.currentPlayingGame);
        });
    }
    
    /// <summary>
    /// Raycasts the UI at the mouse position and returns true only if one of the hits is in the
    /// in-game page's BoardOcclusers. If that page is not active, the occluder list stays empty and
    /// the result is false.
    /// </summary>
    private bool IsPointerOverUI() {

        PointerEventData pEventData = new PointerEventData(EventSystem.current);
        pEventData.pointerId = -1;
        pEventData.position = Input.mousePosition;

        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pEventData, results);

        List<GameObject> occluders = new List<GameObject>();

        UIManager.Instance.DoIfActive<InGamePage>(page => {
            occluders = page.BoardOcclusers;
        });

        foreach(var hit in results){
            if(occluders.Contains(hit.gameObject)){
                return true;
            }
        }

        return false;
    }
}
