using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShootForTheStarsStartStep : PowerStepBase
{
    // Inspector variables

    // Public variables
    public static string TypeCode { get { return "SFTSSS"; } }

    // Private variables
    private ShootForTheStarsMove move;
    private bool isOverlayActive = false;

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
        BoardMechanic.Instance.boardVisualCreation.StartCoroutine(AddHighlightEffect());
    }

    IEnumerator AddHighlightEffect()
    {
        Game game = GameManager.Instance.userData.currentPlayingGame;
        string[,] grid = game.GetCurrentGrid();
        bool optionFound = false;
        MoveOption chosenOption = new MoveOption(default(WordRange), string.Empty, 0, false, null, 0);
        Champ champ = game.LocalPlayer.Champ;
        List<MoveOption> allOptions = null;
        yield return BoardMechanic.Instance.boardVisualCreation.StartCoroutine(WordFinder.FindAllMoveOptions(champ,
            grid,
            game.GetBonusTiles(),
            game.GetScoreGrid(champ),
            game.CurrentPlayer.Rack.AvailableLetters,
            (List<MoveOption> ret) =>
            {
                allOptions = ret;
            }));

        bool bingoOnly = (champPower as ShootForTheStarsPower).BingoOnly;
        List<MoveOption> bestOptions = new List<MoveOption>();
        foreach (var option in allOptions)
        {
            if (bestOptions.Count == 0)
            {
                // There are no word options added, it's automatic
                bestOptions.Add(option);
            }
            else
            {
                // Is there a better option than the best ones we have in the list?
                MoveOption bestOption = bestOptions[0];
                bool clearList = false;
                bool doAdd = false;
                if (option.placedIndexes.Count > bestOption.placedIndexes.Count)
                {
                    clearList = true;
                }
                else if (option.placedIndexes.Count == bestOption.placedIndexes.Count)
                {
                    if (option.points > bestOption.points)
                    {
                        clearList = true;
                    }
                    else if (option.points == bestOption.points)
                    {
                        doAdd = true;
                    }
                }
                if (clearList)
                    bestOptions.Clear();
                if (clearList || doAdd)
                    bestOptions.Add(option);
            }
        }
        if (bestOptions.Count > 0)
        {
            chosenOption = bestOptions[UnityEngine.Random.Range(0, bestOptions.Count)];
            optionFound = true;
        }

        if (optionFound && bingoOnly && !chosenOption.isBingo)
        {
            optionFound = false;
        }


        if (optionFound)
        {
            string word = chosenOption.word;
            WordRange range = chosenOption.range;
            List<int> placedIndexes = chosenOption.placedIndexes;

            // Get letter scores
            List<int> finalIndexes = new List<int>();
            List<Tuple<int, int>> tileToScore = new List<Tuple<int, int>>();
            int index = 0;
            foreach (int i in placedIndexes)
            {
                string pickedLetter = word.Substring(i, 1);
                int score;
                if (pickedLetter == pickedLetter.ToUpper())
                {
                    // Capital letter => blank letter => set artificially higher point value
                    score = 1000;
                }
                else
                {
                    score = GameManager.Instance.designInformation.GetLetterScore(pickedLetter);
                }
                finalIndexes.Add(i);
                tileToScore.Add(new Tuple<int, int>(score, i));
                index++;
            }

            // Pre-shuffle

            for (int i = 1; i < tileToScore.Count; ++i)
            {
                int randomIndex = UnityEngine.Random.Range(0, i);
                var temp = tileToScore[i];
                tileToScore[i] = tileToScore[randomIndex];
                tileToScore[randomIndex] = temp;
            }

            // Sort them by score
            tileToScore.Sort((Tuple<int, int> a, Tuple<int, int> b) =>
            {
                return -a.Item1.CompareTo(b.Item1);
            });

            // Cut the number of highligted tiles to the number that we care about (NumberOfLetters)
            List<int> truncatedIndexes = new List<int>();
            for (int i = 0; i < (champPower as ShootForTheStarsPower).NumberOfLetters && i < tileToScore.Count; i++)
            {
                truncatedIndexes.Add(tileToScore[i].Item2);
            }

            // Create the move with all the action
            GameManager.Instance.eventManager.OnUndoTurn();
            move = new ShootForTheStarsMove(powerNumber, range, word, truncatedIndexes,
                game.CurrentPlayer);
        }
        else
        {
            // No option found
            move = new ShootForTheStarsMove(powerNumber, game.CurrentPlayer);
        }

        GameManager.Instance.saveStateManager.ApplyMoveAndSave(
            move,
            game,
            OnSaveSuccess);
    }

    private void OnSaveSuccess()
    {
        // If we found an option, show it
        if (!string.IsNullOrEmpty(move.Word))
        {
            RefreshAndExit();
        }
        else
        {
            if ((champPower as ShootForTheStarsPower).BingoOnly)
            {
                UIManager.Instance.OpenInformationPopup(champPower.powerName, "No bingos found :-(",
                    RefreshAndExit);
            }
            else
            {
                UIManager.Instance.OpenInformationPopup(champPower.powerName, "No word found :-(",
                    RefreshAndExit);
            }
        }
    }

    private void RefreshAndExit()
    {
        // Undo any turn?
        Player localPlayer = GameManager.Instance.userData.currentPlayingGame.LocalPlayer;

        if (localPlayer.Rack.HasProposedAnything())
        {
            UIManager.Instance.DoIfActive<InGamePage>((InGamePage page) =>
            {
                page.OnUndoButton();
            });
        }

        // Refresh UI to play the highlights
        UIManager.Instance.DoIfActive<InGamePage>((InGamePage page) =>
        {
            page.RefreshUI();
        });

        ExitToNextStep();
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
    }

    public override void ExitToPreviousStep()
    {
        GameManager.Instance.eventManager.OnExitGame -= OnExitGame;
        GameManager.Instance.eventManager.OnTurnEnded -= ExitToNextStep;
        base.ExitToPreviousStep();
        Clear();
    }

    private void Clear()
    {
        isOverlayActive = false;
    }
}
