using UnityEngine;

// True Swap's second step: the popup shows the rack's tiles and the player picks the one to swap
public class TrueSwapTileSelect : PowerStepBase
{
    // Public variables
    public static string TypeCode { get { return "TSTS"; } }

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();
        GameManager.Instance.eventManager.OnUndoTurn.Invoke();

        Rack rack = GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.Rack;
        TrueSwapPowerPopup popup = UIManager.Instance.GetActivePopup(MenuPopups.TrueSwapPowerPopup).GetComponent<TrueSwapPowerPopup>();
        popup.GoToFreeTileContainer(rack.Letters, OnLetterPressed);
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
        UIManager.Instance.ClosePopup(MenuPopups.TrueSwapPowerPopup);
    }

    // Other methods
    private void OnLetterPressed(int _index, string _letter)
    {
        (champPower as TrueSwapPower).letterIndex = _index;
        (champPower as TrueSwapPower).letterToSwap = _letter;
    }
}
