/*
 * Highlights board cells where the current player's rack can make a legal placement, keeping only
 * bonus cells whose type is not CN, MR or NORMAL. Its one setting is saved under "N" and passed to
 * the word finder as its final argument. Apply runs the search itself rather than through Compute,
 * and clears any earlier highlight first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class BonusHighlightEffect : Effect {
    private int letterCount;
    public BonusHighlightEffect(JSONObject obj) {
        letterCount = (int)obj["N"];
    }
    public BonusHighlightEffect(int _letterCount) {
        letterCount = _letterCount;
    }
    public int LetterCount {
        get { return letterCount; }
    }
    override public string GetTypeCode() {
        return TypeCode;
    }
    override public JSONObject AsJSONObject {
        get {
            JSONObject obj = getBaseJson();
            obj["N"] = letterCount;
            return obj;
        }
    }
    static public string TypeCode {
        get {
            return "BonusHighlight";
        }
    }
    static public Effect Make(JSONObject obj) {
        return new BonusHighlightEffect(obj);
    }
    public override IEnumerator Apply() {
        BoardMechanic.Instance.boardVisualCreation.ClearHighlight();

        Game game = GameManager.Instance.userData.currentPlayingGame;
        SpecialBoardTileType[,] bonusTiles = GameManager.Instance.userData.currentPlayingGame.GetBonusTiles();
        string[,] grid = game.GetCurrentGrid();
        int[,] scoreGrid = game.GetScoreGrid(game.CurrentPlayer.Champ);
        SpecialBoardTileType[,] bonuses = game.GetBonusTiles();
        List<string> rack = game.CurrentPlayer.Rack.Letters;
        
        //this doesn't use GetPlayableTiles because we need to highlight bonus spaces instead of player cards
        bool[,] tilesToHighlight = null;
        // The search runs as a coroutine on the board visuals, and its callback fills
        // tilesToHighlight before the filter below reads it.
        yield return BoardMechanic.Instance.boardVisualCreation.StartCoroutine(
            WordFinder.FindLegalTilePlacements(grid, bonusTiles, scoreGrid, rack,
                ret => {
                    tilesToHighlight = ret;
                }, LetterCount));
        
        //we don't need these bonus types anymore, since we're actually highlighting bonus tiles
        for (int r = 0; r < game.BoardHeight; ++r) {
            for (int c = 0; c < game.BoardWidth; ++c) {
                if (bonuses[r,c] == SpecialBoardTileType.CN || bonuses[r,c] == SpecialBoardTileType.MR || bonuses[r,c] == SpecialBoardTileType.NORMAL) {
                    tilesToHighlight[r,c] = false;
                }
            }
        }

        BoardMechanic.Instance.boardVisualCreation.HighlightTiles(tilesToHighlight);

    }
}
