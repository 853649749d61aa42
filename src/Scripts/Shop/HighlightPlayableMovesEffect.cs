/*
 * Hints a spread-out set of the local player's possible moves on the board. Apply asks WordFinder
 * for every move option, sorts a copy by MoveOption.CompareScore, and walks that copy greedily. It
 * takes each word that touches no banned cell, hints the word's range, and adds its cells to one
 * highlight map shown at the end. The "MaxWordsShown" setting caps how many words are taken.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class HighlightPlayableMovesEffect : Effect {
    private int maxWordsShown;
    public HighlightPlayableMovesEffect(JSONObject obj) {
        maxWordsShown = (int)obj["MaxWordsShown"];
    }
    public HighlightPlayableMovesEffect(int _maxWordsShown) {
        maxWordsShown = _maxWordsShown;
    }

    static public string TypeCode {
        get {
            return "HighlightPlayableMovesEffect";
        }
    }
    override public string GetTypeCode() {
        return TypeCode;
    }

    override public JSONObject AsJSONObject {
        get {
            JSONObject obj = getBaseJson();
            obj["MaxWordsShown"] = maxWordsShown;
            return obj;
        }
    }

    static public Effect Make(JSONObject obj) {
        return new HighlightPlayableMovesEffect(obj);
    }


    public override IEnumerator Apply() {
        Game game = GameManager.Instance.userData.currentPlayingGame;
        string[,] grid = game.GetCurrentGrid();
        List<string> rack = game.CurrentPlayer.Rack.Letters;
        // Both dimensions are sized from the first one, so the grid is treated as square.
        int boardSize = grid.GetLength(0);
        bool[,] highlight = new bool[boardSize, boardSize];
        // A cell is banned once it belongs to a chosen word or sits directly above, below, left or
        // right of one. As a result, no two chosen words share a cell or touch orthogonally.
        bool[,] banned = new bool[boardSize, boardSize];
        for (int i = 0; i < boardSize; ++i) {
            for (int j = 0; j < boardSize; ++j) {
                highlight[i, j] = false;
                banned[i, j] = false;
            }
        }

        Champ champ = game.LocalPlayer.Champ;

        List<MoveOption> allOptions = null;
        yield return BoardMechanic.Instance.boardVisualCreation.StartCoroutine(
            WordFinder.FindAllMoveOptions(champ, grid, game.GetBonusTiles(), game.GetScoreGrid(champ), game.CurrentPlayer.Rack.AvailableLetters,
                ret => {
                    allOptions = ret;
                })
        );

        List<MoveOption> theOptions = new List<MoveOption>();
        foreach (MoveOption option in allOptions) {
            theOptions.Add(option);
        }

        // Words are taken in CompareScore order, so the earlier word wins any conflict.
        theOptions.Sort(MoveOption.CompareScore);

        int shown = 0;
        foreach (var word in theOptions) {
            bool shouldCont = false;
            foreach (var coor in word.range.Coordinates) {
                if (banned[coor.Item1, coor.Item2]) {
                    shouldCont = true;
                    break;
                }
            }
            
            if (shouldCont) continue;
            foreach (var coord in word.range.Coordinates) {
                var ownCoordItem1 = coord.Item1;
                var ownCoordItem2 = coord.Item2;
                highlight[ownCoordItem1, ownCoordItem2] = true;
                banned[ownCoordItem1, ownCoordItem2] = true;

                // For example, a chosen word on (3,3), (3,4) and (3,5) bans those cells plus
                // (2,3..5), (4,3..5), (3,2) and (3,6). The bounds checks skip neighbours that fall
                // off the board edge.
                if (ownCoordItem1 > 0) {
                    banned[ownCoordItem1 - 1, ownCoordItem2] = true;
                }

                if (ownCoordItem2 > 0) {
                    banned[ownCoordItem1, ownCoordItem2 - 1] = true;
                }

                if (ownCoordItem1 < boardSize - 1) {
                    banned[ownCoordItem1 + 1, ownCoordItem2] = true;
                }

                if (ownCoordItem2 < boardSize - 1) {
                    banned[ownCoordItem1, ownCoordItem2 + 1] = true;
                }
            }

            BoardMechanic.Instance.boardVisualCreation.HintRange(word.range, 0f);
            ++shown;
            // A limit of 0 means no cap; a limit of 3 stops after the third word taken.
            if (maxWordsShown != 0 && shown >= maxWordsShown) {
                break;
            }
        }

        BoardMechanic.Instance.boardVisualCreation.HighlightTiles(highlight);
    }
}
