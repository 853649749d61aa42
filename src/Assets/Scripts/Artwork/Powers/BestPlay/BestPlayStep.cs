/*
 * Shows or hints a top-scoring word for the current player when a best-play step is entered.
 * Entering subscribes to the exit-game and turn-ended events and asks the game for a word. Once
 * the word arrives, the step either places that word's missing letters from the rack onto the
 * board or builds a hint move, then applies and saves the move. Leaving in either direction
 * unsubscribes both handlers and clears hint tiles from the board.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class BestPlayStep : PowerStepBase
{

    /// <summary>
    /// True when the word's tiles were placed on the board rather than hinted; OnSaveSuccess reads
    /// it to decide whether to refresh the page.
    /// </summary>
    private bool playOnBoard;

    public static string TypeCode
    {
        get { return "BPS"; }
    }

    public override string GetTypeCode()
    {
        return TypeCode;
    }


    public override void EnterStep()
    {
        // ExitToNextStep and ExitToPreviousStep both remove these handlers, so each entry must end
        // in one of those exits or the handlers stay attached.
        GameManager.Instance.eventManager.OnExitGame += this.OnExitGame;

        GameManager.Instance.eventManager.OnTurnEnded += this.ExitToNextStep;

        base.EnterStep();
        // Runs when the word arrives. The hint-only flag picks the move type, and tiles are placed
        // on the board before the move is saved.
        System.Action<BoardWord> OnGotWord = (BoardWord playToHighlight) =>
        {
            Game game = GameManager.Instance.userData.currentPlayingGame;

            bool hintOnly = ((BestPlayPower)this.champPower).HintLocationOnly;

            //Show best on board right away
            this.playOnBoard = !hintOnly;

            Move move;
            if (hintOnly)
            {
                move = new HintBestPlayMove(this.powerNumber, game.CurrentPlayer, ((BestPlayPower)this.champPower).TileCount);
            }
            else
            {
                move = new BestPlayMove(this.powerNumber, game.CurrentPlayer);
            }

            if (!hintOnly)
            {
                this.ShowBestOnBoard(playToHighlight);
            }

            GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, this.OnSaveSuccess);
        };

         // With GoodPlay set, the game is asked for a word within the configured top percentile
         // rather than the single best word.
         if (((BestPlayPower)this.champPower).GoodPlay)
        {
            GameManager.Instance.userData.currentPlayingGame.GetGoodWord(((BestPlayPower)this.champPower).TopPercentile, (ret) =>
            {
                OnGotWord(ret);
            });
        }
        else
        {
            GameManager.Instance.userData.currentPlayingGame.GetBestWord((ret) =>
            {
                OnGotWord(ret);
            });
        }


    }

    private void OnSaveSuccess()
    {
        // After saving, only the hint path refreshes the in-game page.
        if (!this.playOnBoard)
        {
            UIManager.Instance.DoIfActive<InGamePage>((page) =>
            {
                page.RefreshUI();
            });
        }
    }

    /// <summary>
    /// The game argument is ignored; leaving the game ends the step the same way a finished turn
    /// does.
    /// </summary>
    private void OnExitGame(string game)
    {
        this.ExitToNextStep();
    }

    public override void ExitToNextStep()
    {
        GameManager.Instance.eventManager.OnExitGame -= this.OnExitGame;

        GameManager.Instance.eventManager.OnTurnEnded -= this.ExitToNextStep;

        base.ExitToNextStep();
        this.Clear();
    }

    public override void ExitToPreviousStep()
    {
        GameManager.Instance.eventManager.OnExitGame -= this.OnExitGame;

        GameManager.Instance.eventManager.OnTurnEnded -= this.ExitToNextStep;

        base.ExitToPreviousStep();
        this.Clear();
    }

    private void Clear()
    {
        BoardMechanic.Instance.boardVisualCreation.ClearHintTiles();
    }

    /// <summary>
    /// Show Tiles on the board
    /// </summary>
    /// <param name="bestResult">The word which will be display</param>
    private void ShowBestOnBoard(BoardWord bestResult)
    {
        // The word and range.Coordinates share indexes, so position i is both letter i and cell i.
        WordRange range = bestResult.range;

        Game game = GameManager.Instance.userData.currentPlayingGame;

        string[,] currentGrid = game.GetCurrentGrid();

        // indexes that we are allowed to splay a letter from
        List<int> options = new List<int>();
        // loop through the range and consider ones that are empty
        int ind = 0;
        // Only cells that are still empty get a tile; occupied cells already hold part of the
        // word.
        foreach (System.Tuple<int, int> coordinate in range.Coordinates)
        {
            if (string.IsNullOrEmpty(currentGrid[coordinate.Item1, coordinate.Item2]))
            {
                options.Add(ind);
            }
            ++ind;
        }

        List<int> newIndexes = new List<int>();
        List<System.Tuple<int, int>> indexScores = new List<System.Tuple<int, int>>();
        foreach (int indOpt in options)
        {
            string bestChar = bestResult.word.Substring(indOpt, 1);

            // can't splay blanks...
            int charScore;
            // A letter equal to its upper case marks a blank. Blanks get 1000, so the descending
            // sort puts them ahead of every letter score.
            if (bestChar == bestChar.ToUpper())
            {
                charScore = 1000;
            }
            else
            {
                charScore = GameManager.Instance.designInformation.GetLetterScore(bestChar);
            }

            newIndexes.Add(indOpt);
            indexScores.Add(new System.Tuple<int, int>(charScore, indOpt));
        }

        // Swaps each entry with a random earlier one, so that which of several equal-scoring
        // positions survive the cut is not fixed by word order; List.Sort is not stable.
        for (int i = 1; i < indexScores.Count; ++i)
        {
            if (indexScores[i] != null)
            {
                int rndIndex = Random.Range(0,i);
                System.Tuple<int, int> t = indexScores[i];
                indexScores[i] = indexScores[rndIndex];
                indexScores[rndIndex] = t;
            }
        }

        // if 0 then all
        int numToShow = ((BestPlayPower)this.champPower).TileCount;
        if (numToShow == 0)
        {
            numToShow = int.MaxValue;
        }

        indexScores.Sort((a, b) =>
        {
            return -a.Item1.CompareTo(b.Item1);
        });

        // Example: with a tile count of 2 and empty positions scoring 1000 (a blank), 4 and 1, the
        // blank and the 4-point letter are shown.
        List<int> bestIndexes = new List<int>();
        for (int i = 0; i < numToShow && i < indexScores.Count; ++i)
        {
            bestIndexes.Add(indexScores[i].Item2);
        }

        // default (if not playing on board) so clear board
        Rack rack = game.CurrentPlayer.Rack;

        // The undo-turn event fires before any tile is placed; the rack search below skips any
        // slot that still has a proposed move.
        GameManager.Instance.eventManager.OnUndoTurn();

        foreach (int ind_2 in bestIndexes)
        {
            System.Tuple<int, int> coordinate = range.Coordinates[ind_2];
            string character = bestResult.word.Substring(ind_2, 1);
            if (character.ToUpper() == character)
            {
                character = " ";
            }

            int chosenIndex = -1;
            // Looks for a free rack slot holding the needed letter, treating an upper-case rack
            // letter as a blank. The loop does not stop early, so the last matching slot wins.
            for(int i = 0 ; i < rack.AvailableLetters.Count; ++i)
            {
                string letter = rack.AvailableLetters[i];
                if (rack.ProposedMove[i] != null)
                {
                    continue;
                }
                if (letter.ToUpper() == letter)
                {
                    letter = " ";
                }
                if (letter == character)
                {
                    chosenIndex = i;
                }
            }
            if (chosenIndex < 0)
            {
                // When no free tile matches, the exception also stops placement of the remaining
                // letters.
                throw new System.Exception("Letter not found!");
            }
            rack.addProposedMove(chosenIndex, coordinate);
            // A placed blank is given the word's own letter.
            if (character == " ")
            {
                rack.chooseLetterForBlank(chosenIndex, bestResult.word.Substring(ind_2, 1));
            }

            BoardMechanic.Instance.boardController.MoveLetterToBoard(bestResult.word.Substring(ind_2, 1), chosenIndex, coordinate.Item1, coordinate.Item2);

            // The rack display is updated only when the in-game page is active; the rack model
            // changes either way.
            UIManager.Instance.DoIfActive<InGamePage>((page) =>
            {
                BoardMechanic.Instance.boardVisualCreation.BoardRack.RemoveLetterAtRackIndex(chosenIndex);
            });
        }
    }
   

}
