/*
 * Highlights cells where the current player's available letters can be legally placed, restricted
 * to chosen bonus tile types. ComputeInternal runs the search and filter and stores the result in
 * tilesToHighlight. Apply displays that result, first starting Compute and waiting if nothing has
 * been computed yet. This split lets the search run ahead of time through Compute, so Apply can
 * draw immediately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System.Diagnostics;

public class HighlightPlayableTilesEffect : Effect {
    /// <summary>
    /// Comma-separated tile type names; null or empty means every special tile type.
    /// </summary>
    private string tileTypesStr;
    private Stopwatch sw = new Stopwatch();

    public HighlightPlayableTilesEffect(JSONObject obj) {
        tileTypesStr = obj["TileTypes"];
    }
    public HighlightPlayableTilesEffect(string tileTypes) {
        tileTypesStr = tileTypes;
    }

    public bool[,] tilesToHighlight { get; private set; }

    static public string TypeCode {
        get {
            return "HighlightPlayableTilesEffect";
        }
    }
    override public string GetTypeCode() {
        return TypeCode;
    }
    override public JSONObject AsJSONObject {
        get {
            JSONObject obj = getBaseJson();
            obj["TileTypes"] = tileTypesStr;
            return obj;
        }
    }

    static public Effect Make(JSONObject obj) {
        return new HighlightPlayableTilesEffect(obj);
    }

    protected override IEnumerator ComputeInternal() {
        sw.Reset();
        sw.Start();
        Game game = GameManager.Instance.userData.currentPlayingGame;
        List<SpecialBoardTileType> tileTypes;
        if (string.IsNullOrEmpty(tileTypesStr)) {
            tileTypes = new List<SpecialBoardTileType>(DesignInformation.GetAllSpecialBoardTileTypes());
        } else {
            tileTypes = new List<SpecialBoardTileType>();
            // Each piece goes to TileTypeForString unchanged, with no trimming, so two
            // comma-separated names give two entries.
            string[] typeStrings = tileTypesStr.Split(new char[] { ',' });
            foreach (string str in typeStrings) {
                tileTypes.Add(DesignInformation.TileTypeForString(str));
            }
        }

        SpecialBoardTileType[,] bonusTiles = GameManager.Instance.userData.currentPlayingGame.GetBonusTiles();

        string[,] grid = game.GetCurrentGrid();
        int[,] scoreGrid = game.GetScoreGrid(game.CurrentPlayer.Champ);
        SpecialBoardTileType[,] bonuses = game.GetBonusTiles();
        List<string> rack = game.CurrentPlayer.Rack.AvailableLetters;

        tilesToHighlight = null;
        yield return BoardMechanic.Instance.StartCoroutine(
            WordFinder.FindLegalTilePlacements(grid, bonusTiles, scoreGrid, rack,
                ret => {
                    tilesToHighlight = ret;
                }, 0));

        for (int r = 0; r < game.BoardHeight; ++r) {
            for (int c = 0; c < game.BoardWidth; ++c) {
                // A cell with a legal placement stays lit only if its bonus type is listed; cells
                // without one stay false.
                if (tilesToHighlight[r, c] && !tileTypes.Contains(bonuses[r, c])) {
                    tilesToHighlight[r, c] = false;
                }
            }
        }
        sw.Stop();
        // Completing here sets hasComputed, which releases the wait in Apply and runs any queued
        // callbacks.
        OnComputeComplete();
    }

    public override IEnumerator Apply() {
        if (!hasComputed) {
            Compute();
            // WaitUntil checks once per frame until the compute finishes. A compute already in
            // progress is not restarted, because Compute then only queues.
            yield return new WaitUntil(() => hasComputed);
        }
        BoardMechanic.Instance.boardVisualCreation.ActivateDarkenCircle(0f);

        BoardMechanic.Instance.boardVisualCreation.HighlightTiles(tilesToHighlight);

        UIManager.Instance.DoIfActive((InGamePage page) => {
            page.TurnOffActivityShadow();
        });
    }
}
