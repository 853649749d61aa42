/*
 * Builds one board-growth move that puts random special tile types on distinct random empty,
 * non-bonus board tiles, then applies and saves it. Entering the step builds the move at once. The
 * save callback refreshes the in-game page and moves on to the next step. While the step is
 * active, a new touch also exits it. Both exits clear isStateActive, so later touches are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardGrowthStep : PowerStepBase {

    List<GameObject> tileObjs;
    BestPlayOverlay overlay;
    private bool isStateActive;

    public static string TypeCode
    {
        get { return "BGS"; }
    }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public override void EnterStep()
    {
        base.EnterStep();
        this.isStateActive = true;
        this.AddMove();
    }

    public void AddMove()
    {
        // The cast needs champPower to be a BoardGrowthPower.
        int numberOfTiles = ((BoardGrowthPower)this.champPower).NumberOfTiles;
        Game game = GameManager.Instance.userData.currentPlayingGame;
        string tileTypesStr = ((BoardGrowthPower)this.champPower).TileTypes;
        List<SpecialBoardTileType> tileTypes = new List<SpecialBoardTileType>();

        // If tile types is not set, default to all tiles but the undefined types
        if (string.IsNullOrEmpty(tileTypesStr))
        {
            tileTypes = DesignInformation.GetAllSpecialBoardTileTypes();
            tileTypes.Remove(SpecialBoardTileType.None);
            tileTypes.Remove(SpecialBoardTileType.CN);
            tileTypes.Remove(SpecialBoardTileType.MR);
        }
        else
        {
            // Each comma-separated entry becomes one type, so a repeated entry makes that type
            // more likely in the uniform pick below.
            string[] tileTypeStrings = ((BoardGrowthPower)this.champPower).TileTypes.Split(',');
            foreach (string e in tileTypeStrings)
            {
                tileTypes.Add(Game.StringToSpecialBoardTileType(e));
            }
        }

        List<BoardGrowthInfo> info = new List<BoardGrowthInfo>();
        List<System.Tuple<int, int>> locationUsed = new List<System.Tuple<int, int>>();
        int repeatedPicks = 0;

        while(info.Count < numberOfTiles)
        {
            // The tile type is drawn on every pass, even when the location is rejected.
            System.Tuple<int, int> location = game.GetRandomEmptyNoBonusBoardTile();
            SpecialBoardTileType newTile = tileTypes[Random.RandomRange(0, tileTypes.Count)];
            // Tuple equality compares both coordinates by value, so a repeat of the same cell is
            // detected.
            if (locationUsed.Contains(location))
            {
                // Stop once random picks keep landing on used tiles; the board has no room left
                if (++repeatedPicks > 100 * numberOfTiles)
                {
                    break;
                }
                continue;
            }
            else
            {
                info.Add(new BoardGrowthInfo(location.Item1, location.Item2, newTile));
                locationUsed.Add(location);
                // The reset makes the limit count only misses in a row. For example, with 3 tiles,
                // 301 misses in a row end the loop with fewer tiles than asked for.
                repeatedPicks = 0;
            }
        }

        BoardGrowthMove move = new BoardGrowthMove(this.powerNumber, info, game.CurrentPlayer);
        GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, this.OnSaveSuccess);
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
        this.isStateActive = false;
    }

    public override void ExitToPreviousStep()
    {
        base.ExitToPreviousStep();
        this.isStateActive = false;
    }

    public override void UpdateStep()
    {
        // isStateActive is false after either exit, so a later touch never exits twice.
        if(this.isStateActive && Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
        {
            this.ExitToNextStep();
        }
    }

}
