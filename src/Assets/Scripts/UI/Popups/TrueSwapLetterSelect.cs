using UnityEngine;

// True Swap's last step: the popup shows the bag's letters; the one picked replaces the rack tile, which goes into the bag
public class TrueSwapLetterSelect : PowerStepBase
{
    // Public variables
    public static string TypeCode { get { return "TSSel"; } }

    // Inherited methods
    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();
        UIManager.Instance.GetActivePopup(MenuPopups.TrueSwapPowerPopup).GetComponent<TrueSwapPowerPopup>().GoToLettterContainer();
    }

    public override void ExitToNextStep()
    {
        base.ExitToNextStep();
        UIManager.Instance.ClosePopup(MenuPopups.TrueSwapPowerPopup);

        TrueSwapPower power = champPower as TrueSwapPower;
        Game game = GameManager.Instance.userData.currentPlayingGame;
        TrueSwapMove move = new TrueSwapMove(powerNumber, power.letterIndex, power.letterToSwap, power.letterToSwapWith, false, game.CurrentPlayer);
        GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, OnSaveSuccess);
    }

    // Other methods
    private void OnSaveSuccess()
    {
        UIManager.Instance.DoIfActive<InGamePage>((InGamePage page) =>
        {
            page.RefreshUI();
        });
    }
}
