/*
 * Holds the board state for the game being viewed and links game events to the board visuals and
 * BoardController. Entering a game subscribes the tile-occupancy and blank-letter events, builds
 * and fills the board, and highlights the last played word; exiting unsubscribes them and clears
 * the board. Every change to the local player's tiles recomputes the proposed move, publishes its
 * primary word in the static playedWord, and marks word status on the board. Undo and a played
 * turn are passed on to BoardController.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;

/* Script particullary made for the interaction with the main board of the game.
 */

//Generell information about the board, used in many other scripts maily for score, wordStatus, word,...
public class BoardMechanic : MonoBehaviour {

    public static int playedScore;
    /// <summary>
    /// Primary word of the current proposal, shared statically with other scripts. It is reset to
    /// null when a turn ends.
    /// </summary>
    public static string playedWord;

    public static BoardMechanic Instance { get; private set; }

    [SerializeField] public BoardController boardController;
    [SerializeField] Camera rackCamera;
    public BoardVisualCreation boardVisualCreation;
    public int gameBoardChangeId;

    public DictionaryWordCheck dictionaryWordCheck;

    //This stores the last word played (for easy access from the TileLockController and anyone else)
    private Tuple<BoardWord, List<int>> lastBoardWordPlayed;
    public Game currentGame;

    /// <summary>
    /// Keeps the first instance. A later copy removes only this component, not its GameObject.
    /// </summary>
    void Awake() {
        //note: this code assumes that this script is added only on the relevant Board gameobject in the scene, and on no other! -> trustworthy programming
        if (Instance == null) {
            Instance = this;
        }
        else {
            Destroy(this);
        }
    }

    // Use this for initialization
    void Start ()
    {
        GameManager.Instance.eventManager.OnEnterGame += OnEnterGame;
        GameManager.Instance.eventManager.OnGameChanged += OnGameChanged;
        GameManager.Instance.eventManager.OnTurnEnded += OnTurnEnded;
        GameManager.Instance.eventManager.OnExitGame += OnExitGame;
        GameManager.Instance.eventManager.OnUndoTurn += OnUndoTurn;

        // BoardVisualCreation must be on the same GameObject. BoardController receives it here,
        // before any tile drop can reach it.
        boardVisualCreation = GetComponent<BoardVisualCreation>();
        boardController.InitWithCamera(boardVisualCreation);

        dictionaryWordCheck = DictionaryWordCheck.Instance;
    }
    
    void OnTurnEnded() {
        playedWord = null;
    }
    
    /// <summary>
    /// Refreshes tile types and the last-word highlight for an updated game without rebuilding or
    /// repopulating the board.
    /// </summary>
    void OnGameChanged(Game _game) {
        currentGame = _game;

        boardVisualCreation.UpdateMatrixTypes(currentGame);
        
        lastBoardWordPlayed = currentGame.GetLastPlayedWord();

        boardVisualCreation.ClearLastPlayedWordState();
        boardVisualCreation.SelectLastWordPlayed(lastBoardWordPlayed);
    }

    /// <summary>
    /// The tile and blank-letter handlers are attached per game and detached in OnExitGame, so each
    /// game has exactly one subscription of each.
    /// </summary>
    void OnEnterGame(LocalGame _game) {
        GameManager.Instance.eventManager.OnTileOccupied += OnTileOccupied;
        GameManager.Instance.eventManager.OnTileUnoccupied += OnTileUnoccupied; 
        GameManager.Instance.eventManager.OnBlankLetterSelected += OnBlankLetterSelected; 
        
        currentGame = _game.gameDetail;
        gameBoardChangeId = 0;
        boardVisualCreation.InitBoard(_game.gameDetail);
        boardVisualCreation.PopulateBoardWithLetters(currentGame);

        lastBoardWordPlayed = currentGame.GetLastPlayedWord();
        boardVisualCreation.ClearLastPlayedWordState();
        boardVisualCreation.SelectLastWordPlayed(lastBoardWordPlayed);
    }

    /// <summary>
    /// Each entry sets the tile type at its row and column, and gameBoardChangeId records how many
    /// entries the last update had. Each tileType string must be a SpecialBoardTileType name,
    /// because Enum.Parse throws otherwise.
    /// </summary>
    public void UpdateGameStateFromPowers(SimpleJSON.JSONArray _json) {
        gameBoardChangeId = _json.Count;
        for(int i = 0; i < _json.Count; i++) {
            int row = _json[i]["row"].AsInt;
            int column = _json[i]["column"].AsInt;
            SpecialBoardTileType tileType = (SpecialBoardTileType)Enum.Parse(typeof(SpecialBoardTileType), _json[i]["tileType"]);

            boardVisualCreation.UpdateTileType(row, column, tileType);
        }
    }

    void OnExitGame(string _log) {
        GameManager.Instance.eventManager.OnTileOccupied -= OnTileOccupied;
        GameManager.Instance.eventManager.OnTileUnoccupied -= OnTileUnoccupied; 
        GameManager.Instance.eventManager.OnBlankLetterSelected -= OnBlankLetterSelected; 

        boardVisualCreation.BoardCamera.SetPositionToOrig();
        boardVisualCreation.ClearBoard();
    }

    /// <summary>
    /// The chosen letter is stored for the blank's rack slot before the proposed move is rebuilt,
    /// so the word check below sees the chosen letter.
    /// </summary>
    private void OnBlankLetterSelected(LetterTile tile) {
        currentGame.LocalPlayer.Rack.chooseLetterForBlank(tile.rackIndex, tile.letter.text);
        currentGame.LocalPlayer.UpdateProposedMove();
        
        CheckPlayedWords();
    }

    void OnTileOccupied(BoardTile _tile) {
        CheckPlayedWords();
    }

    void OnTileUnoccupied(BoardTile _tile) {
        CheckPlayedWords();
    }

    /// <summary>
    /// Runs after every placement, removal or blank choice. It scores the local player's whole
    /// proposed move again, not just the changed tile.
    /// </summary>
    private void CheckPlayedWords() {
        NormalMove move = currentGame.LocalPlayer.GetProposedMove();
        MoveSummary moveSummary = move.getMoveSummary();
        playedWord = moveSummary.primaryWord;
        boardVisualCreation.SetWordStatusOnBoard(moveSummary);
        
        UIManager.Instance.DoIfActive<InGamePage>(page =>
        {
            page.UpdateLastMoveText(GameManager.Instance.userData.currentPlayingGame);
        });
    }

    /// <summary>
    /// A tile still being dragged is returned to the rack first. The rack proposal is then cleared
    /// before BoardController destroys the placed tiles.
    /// </summary>
    void OnUndoTurn() {
        if(boardVisualCreation.BoardRack.IsDraggingTile()) {
            boardVisualCreation.BoardRack.RevertDraggingTileToRack();
        }
        
        currentGame.LocalPlayer.Rack.ClearProposal();
        boardController.OnUndoTurn();
    }

    public void OnTurnPlayed(){
        boardController.OnTurnPlayed();
    }
}
