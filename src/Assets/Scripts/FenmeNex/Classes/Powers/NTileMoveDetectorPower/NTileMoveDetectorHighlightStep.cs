using UnityEngine;

public class NTileMoveDetectorHighlightStep : PowerStepBase
{
    // Inspector variables
    [SerializeField]
    private LetterTile tilePref;

    // Public variables
    public static string TypeCode { get { return "NTMDHS"; } }

    // Private variables
    private bool isStateActive = false;

    // Getters

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        GameManager.Instance.eventManager.OnExitGame += OnExitGame;
        GameManager.Instance.eventManager.OnTurnEnded += ExitToNextStep;
        base.EnterStep();
        bool isMyTurn = GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.IsLocalPlayer;
        if (isMyTurn)
        {
            OpenBestWord();
        }
    }

    private void OpenBestWord()
    {
        isStateActive = true;
        int tileCount = (champPower as NTileMoveDetector).TileCount;
        int movesCount = (champPower as NTileMoveDetector).MovesCount;
        bool letters = (champPower as NTileMoveDetector).ShowLetters;
        Game currGame = GameManager.Instance.userData.currentPlayingGame;
        NTileDetectorHighlightMove move = new NTileDetectorHighlightMove(powerNumber, tileCount, movesCount, letters, currGame.CurrentPlayer);
        GameManager.Instance.saveStateManager.ApplyMoveAndSave(
                move,
                currGame,
                OnSaveSuccess);
    }

    private void OnSaveSuccess()
    {
        ShowOnBoard();
    }

    private void OnExitGame(string game)
    {
        ExitToNextStep();
    }

    public override void ExitToNextStep()
    {
        GameManager.Instance.eventManager.OnExitGame -= OnExitGame;
        GameManager.Instance.eventManager.OnTurnEnded -= ExitToNextStep;
        base.ExitToNextStep();
        Clear();
        isStateActive = false;
    }

    public override void ExitToPreviousStep()
    {
        GameManager.Instance.eventManager.OnExitGame -= OnExitGame;
        GameManager.Instance.eventManager.OnTurnEnded -= ExitToNextStep;
        base.ExitToPreviousStep();
        Clear();
        isStateActive = false;
    }

    private void Clear()
    {
        BoardMechanic.Instance.boardVisualCreation.ClearHintTiles();
    }

    private void ShowOnBoard()
    {
        UIManager.Instance.DoIfActive<InGamePage>((InGamePage page) =>
        {
            page.RefreshUI();
        });
    }
}
