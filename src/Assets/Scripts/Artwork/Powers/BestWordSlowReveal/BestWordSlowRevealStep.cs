/*
 * Reveals more of the best word's letters as a saved move. It refuses when an existing best-play
 * hint already covers every empty cell of that word. When such a hint exists, the word finder runs
 * as a coroutine and the decision waits for its callback; otherwise the move is applied at once.
 * After a successful save, the in-game page is refreshed and the step exits.
 */
using UnityEngine;
using System;

public class BestWordSlowRevealStep : PowerStepBase {

    public static string TypeCode
    {
        get { return "BWSRS"; }
    }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();

        var game = GameManager.Instance.userData.currentPlayingGame;

        // Any letters already proposed from the rack are undone through the in-game page before
        // the move is applied and saved.
        System.Action applyMoveFunc = () =>
        {
            if (GameManager.Instance.userData.currentPlayingGame.CurrentPlayer.Rack.HasProposedAnything())
            {
                UIManager.Instance.DoIfActive<InGamePage>((page) =>
                {
                    page.OnUndoButton();
                });
            }

            BestWordSlowRevealMove move = new BestWordSlowRevealMove(this.powerNumber, game.CurrentPlayer);
            GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, this.OnSaveSuccess);
        };

        HintBestPlayEffect existingEffect = game.GetHintBestPlayEffect();
        if (existingEffect != null)
        {
            StartCoroutine(WordFinder.findBestWordOption(game.GetCurrentGrid(), game.GetBonusTiles(), game.GetScoreGrid(game.CurrentPlayer.Champ), game.CurrentPlayer.Rack.AvailableLetters, game.CurrentPlayer.Champ, (bestOption) =>
            {
                WordRange range = bestOption.Item1.Item1;

                string[,] currentGrid = game.GetCurrentGrid();

                // number of letters that we are allowed to splay
                int numberOfLets = 0;
                // loop through the range and consider ones that are empty
                foreach (System.Tuple<int, int> coordinate in range.Coordinates)
                {
                    // Example: in a five-cell word with two cells filled, the count is 3. A hint
                    // already showing 3 tiles then opens the popup, and the step exits without
                    // making a move.
                    if (string.IsNullOrEmpty(currentGrid[coordinate.Item1, coordinate.Item2]))
                    {
                        ++numberOfLets;
                    }
                }

                int numberLetsToShow = existingEffect.TileCount;

                if (numberLetsToShow >= numberOfLets)
                {
                    UIManager.Instance.OpenInformationPopup(this.champPower.powerName, "You have already revealed all the letters!", false);
                    this.ExitToNextStep();
                }
                else
                {
                    applyMoveFunc();
                }
            }));
        }
        else
        {
            applyMoveFunc();
        }
    }

    private void OnSaveSuccess()
    {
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
