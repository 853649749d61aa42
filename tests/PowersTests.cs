using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static BotGame;

// Champs' powers in a game against a bot: the power button dragged from the game screen onto the board starts the
// power, its steps run (popups, taps on rack tiles and board squares), its move is applied and saved, a charge is
// spent and its effect shows; passive powers in the scoring and a champ's power at its turn start; the limits on
// starting a power. The starter champ carries Double Next Word, Pass For Points and Three Point Sprinkle; the others
// are the lobby's free champs.
public class PowersTests
{
    [Fact]
    public void DoubleNextWordIsUsedAtOnceAndTheWordPlayedNextScoresDouble()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);

            UsePower(run, 0);
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "X2"), "the power's move saved");
            Assert.Equal(0, game.LocalPlayer.GetChargesRemaining(0));
            Assert.Equal(0, SavedPlayer(run, game)["Charges"].AsArray[0].AsInt);
            // The multiplier is saved with the player until the next word uses it.
            Assert.Equal(2, SavedPlayer(run, game)["NextTurnBonusMultiplier"].AsInt);

            int points = PlayWord(run, game);
            // The score is twice the board's proposed points, because PlayWord reads those before
            // the doubling.
            Assert.Equal(2 * points, game.LocalPlayer.Score);
            run.Until(() => ScoreText(run, "leftPlayerScoreNotSelected") == (2 * points).ToString(), "the doubled score shown");
            Assert.Equal(2 * points, SavedPlayer(run, game)["Score"].AsInt);
        }
    }

    [Fact]
    public void BoosterAddsItsPointsToTheRackTileTappedInItsPopup()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "alice");
            // The blank (" ") is skipped, so letterPoints is a letter's value.
            int tile = Enumerable.Range(0, 7).First(i => game.LocalPlayer.Rack.Letters[i] != " ");
            int letterPoints = GameManager.Instance.designInformation.GetLetterScore(game.LocalPlayer.Rack.Letters[tile]);

            UsePower(run, 0);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.BoosterPopup), "the booster's popup");
            BoosterPopup popup = Popup<BoosterPopup>(MenuPopups.BoosterPopup);
            TapRackTile(run, tile);
            run.Do(() => popup.UseIt());
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "BW"), "the power's move saved");

            JSONNode move = SavedMoves(run, game).Single(m => m["Type"].Value == "BW");
            Assert.Equal(tile, move["Data"]["RackIndex"].AsInt);
            Assert.Equal(2, move["Data"]["Points"].AsInt);
            Assert.Equal(2, SavedPlayer(run, game)["Charges"].AsArray[0].AsInt);
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.BoosterPopup));
            // The tile's points are its letter's value plus the 2 the booster added.
            Assert.Equal(letterPoints + 2, game.LocalPlayer.Rack.GetPointsForRackIndex(tile));
            run.Until(() => RackView().GetRackTileForRackIndex(tile).GetScore().GetComponent<TMPro.TextMeshPro>().text
                == (letterPoints + 2).ToString(), "the boosted points on the rack tile");
        }
    }

    // Biggie's Meteor blocks the square tapped, then his Double Triple makes the double word square tapped a triple word
    // square; a second square tapped at once is left alone by either
    [Fact]
    public void MeteorBlocksTheBoardSquareTappedAfterItsConfirmation()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "biggie");

            UsePower(run, 0);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.ConfirmationPopup), "the meteor's confirmation");
            run.Do(() => Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Confirm());
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.MeteorPowerPopup), "the meteor's popup");
            TapSquare(run, 6, 6);
            // a second square tapped at once, before the save moves the power on, is not blocked too
            TapSquare(run, 6, 8);
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "MT"), "the power's move saved");

            JSONNode move = SavedMoves(run, game).Single(m => m["Type"].Value == "MT");
            // The saved square is the first one tapped.
            Assert.Equal(new[] { 6, 6 }, new[] { move["Data"]["R"].AsInt, move["Data"]["C"].AsInt });
            Assert.Equal(0, SavedPlayer(run, game)["Charges"].AsArray[0].AsInt);
            Assert.Equal(SpecialBoardTileType.MR, game.GetBonusTiles()[6, 6]);
            Assert.NotEqual(SpecialBoardTileType.MR, game.GetBonusTiles()[6, 8]);
            run.Until(() => !UIManager.Instance.IsPopupActive(MenuPopups.MeteorPowerPopup), "the popup closed");
            Assert.Equal(SpecialBoardTileType.MR, BoardMechanic.Instance.boardVisualCreation.gameBoard[6][6].boardType);
            // a tile dropped on the blocked square goes back to the rack
            run.Drop(0, 6, 6);
            Assert.False(game.LocalPlayer.Rack.HasProposedAnything());

            // Double Triple: the double word square tapped becomes a triple word square; a second one tapped at once does not
            List<(int, int)> dw = Enumerable.Range(0, 225).Select(i => (i / 15, i % 15)).Where(s => game.GetBonusTiles()[s.Item1, s.Item2] == SpecialBoardTileType.DW).ToList();
            UsePower(run, 1);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.DoubleTriplePowerPopup), "the double triple's popup");
            run.Do(() => Popup<DoubleTriplePowerPopup>(MenuPopups.DoubleTriplePowerPopup).UseIt());
            Frames(run, 2);
            TapSquare(run, dw[0].Item1, dw[0].Item2);
            TapSquare(run, dw[1].Item1, dw[1].Item2);
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "DT"), "the double triple's move saved");
            Frames(run, 30);
            // Thirty frames after the save there is still only one DT move, so the second tap made
            // no move of its own.
            Assert.Single(SavedMoves(run, game), m => m["Type"].Value == "DT");
            Assert.Equal((SpecialBoardTileType.TW, SpecialBoardTileType.DW), (game.GetBonusTiles()[dw[0].Item1, dw[0].Item2], game.GetBonusTiles()[dw[1].Item1, dw[1].Item2]));
        }
    }

    // Biggie's Board Growth adds two bonus squares on plain empty squares; with one such square left it adds that one and
    // finishes
    [Fact]
    public async Task BoardGrowthWithOnePlainSquareLeftMakesItABonusSquareAndFinishes()
    {
        string data, gameId;
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "biggie");
            (data, gameId) = (run.Data, game.GameId);
            // (0, 1) must start plain, since it is the one square the edit below leaves plain.
            Assert.Equal(SpecialBoardTileType.None, game.GetBonusTiles()[0, 1]);
        }
        // the board as the server keeps it: every plain square but one made a bonus square
        string file = System.IO.Path.Combine(data, "firebase-database.json");
        JSONNode database = JSON.Parse(System.IO.File.ReadAllText(file));
        // Every user's state is searched, and only the entries holding this game are changed.
        foreach (JSONNode games in SocialTests.Children(database["local"]["UserGameStates"]))
            if (games["GameDetail"][gameId] != null)
                for (int r = 0; r < 15; r++)
                    for (int c = 0; c < 15; c++)
                        if (games["GameDetail"][gameId]["BoardSquares"]["r" + r]["c" + c].Value == "" && (r, c) != (0, 1))
                            games["GameDetail"][gameId]["BoardSquares"]["r" + r]["c" + c] = "DL";
        System.IO.File.WriteAllText(file, database.ToString());

        using (GameRun run = Reopen(data, gameId, out Game game))
        {
            // The power is dragged only once the board and a full rack are shown.
            run.Until(() => !run.Page<InGamePage>().IsEmoteScrim && RackView().GetCurrentLetters().Count == 7, "the board and the rack");
            // the power runs on a thread of its own: one that never finishes fails the test after a while
            Task power = Task.Run(() =>
            {
                UsePower(run, 2);
                run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "BG"), "the power's move saved");
            });
            Assert.True(await Task.WhenAny(power, Task.Delay(30000)) == power, "the power never finished");
            // WhenAny never throws. Awaiting the finished task surfaces an exception thrown inside
            // it, such as a failed Until.
            await power;

            Assert.NotEqual(SpecialBoardTileType.None, game.GetBonusTiles()[0, 1]);
            // One use leaves 1 charge on the third power, the power that finished.
            Assert.Equal(1, SavedPlayer(run, game)["Charges"].AsArray[2].AsInt);
            Assert.True(game.CurrentPlayer.IsLocalPlayer);
        }
    }

    // Alice's True Swap: the rack tile picked in its popup goes into the bag for the bag's letter picked (not the tile's
    // own); the turn goes on. The next start reads the rack, the bag and the move back
    [Fact]
    public void TrueSwapTradesTheRackTilePickedForTheBagLetterPickedAlsoOnTheNextStart()
    {
        string data, gameId, bag;
        List<string> rack;
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "alice");
            (data, gameId) = (run.Data, game.GameId);
            string old = game.LocalPlayer.Rack.Letters[2];
            // The bag letter taken must differ from the tile's letter. Otherwise the rack and the
            // bag would come out unchanged and the test would prove nothing.
            string wanted = game.LetterBag.LetterQueue.Select(c => c.ToString()).First(l => l != old);
            // This is the bag expected after the swap: one copy of wanted taken out, the old
            // letter put in, then sorted so the queue's order is not tested. For example, a queue
            // "abc" with old "a" and wanted "b" becomes "ac" + "a", sorted to "aac".
            bag = string.Concat((game.LetterBag.LetterQueue.Remove(game.LetterBag.LetterQueue.IndexOf(wanted), 1) + old).OrderBy(c => c));
            rack = game.LocalPlayer.Rack.Letters.Select((l, i) => i == 2 ? wanted : l).ToList();

            UsePower(run, 1);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.TrueSwapPowerPopup), "the power's popup");
            TrueSwapPowerPopup popup = Popup<TrueSwapPowerPopup>(MenuPopups.TrueSwapPowerPopup);
            run.Do(() => popup.UseIt());
            run.Until(() => popup.GetComponentsInChildren<TrueSwapUITile>().Length == 7, "the rack's tiles in the popup");
            TrueSwapUITile tile = popup.GetComponentsInChildren<TrueSwapUITile>()[2];
            Assert.Equal(old, tile.GetComponentInChildren<Text>().text);
            run.Do(() => tile.GetComponent<Button>().onClick.Invoke());
            run.Do(() => popup.GetComponentInChildren<TrueSwapTileContainer>().OnSwap());
            run.Until(() => popup.GetComponentsInChildren<SwapFreeUILetter>().Length == 26, "the letters to pick");
            TrueSwapSelectLetterContainer letters = popup.GetComponentInChildren<TrueSwapSelectLetterContainer>();
            // the tile's own letter is not offered: picked first, it is not the one taken
            foreach (string pick in new[] { old, wanted })
            {
                run.Do(() => letters.GetComponentsInChildren<SwapFreeUILetter>().Single(l => l.letter.text == pick).GetComponent<Button>().onClick.Invoke());
                run.Do(() => letters.OnMorph());
                Frames(run, 2);
            }
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "TS"), "the power's move saved");

            Assert.Equal(rack, game.LocalPlayer.Rack.Letters);
            Assert.Equal(bag, string.Concat(game.LetterBag.LetterQueue.OrderBy(c => c)));
            Assert.True(game.CurrentPlayer.IsLocalPlayer);
            // The swap does not end the turn, so this is still the game's first turn.
            Assert.Equal(1, game.TurnNumber);
            JSONNode move = SavedMoves(run, game).Single(m => m["Type"].Value == "TS");
            Assert.Equal((2, old, wanted), (move["Data"]["RackIndex"].AsInt, move["Data"]["OldLetter"].Value, move["Data"]["NewLetter"].Value));
            Assert.Equal(rack, Items(SavedPlayer(run, game)["Rack"]["Letters"]).Select(l => l.Value));
            Assert.Equal(0, SavedPlayer(run, game)["Charges"].AsArray[1].AsInt);
            Assert.Equal(bag, string.Concat(SavedGame(run, game, GameRun.User.UserId)["LetterBag"]["q"].Value.OrderBy(c => c)));
            run.Until(() => RackView().GetRackTileForRackIndex(2).Letter == wanted, "the new letter on the rack");
        }
        using (GameRun run = Reopen(data, gameId, out Game game))
        {
            Assert.Equal(rack, game.LocalPlayer.Rack.Letters);
            Assert.Equal(bag, string.Concat(game.LetterBag.LetterQueue.OrderBy(c => c)));
            // Turn index 0, move index 0 is the swap, the first move of the game.
            var move = (TrueSwapMove)game.GetMoveForIndices(new System.Tuple<int, int>(0, 0));
            // rack[2] is the letter taken from the bag. The move is not an end-turn move, matching
            // the turn going on.
            Assert.Equal((2, rack[2], false), (move.LetterIndex, move.LetterToSwapFor, move.IsEndTurnMove));
            Assert.Equal(0, game.LocalPlayer.GetChargesRemaining(1));
        }
    }

    // Alice's Morph Letter: a letter on the board, tapped, becomes the letter picked in its popup (one in the bag keeping
    // the square's words words), and the turn ends. The next start reads the board and the move back
    [Fact]
    public void MorphLetterTurnsTheBoardLetterTappedIntoTheLetterPickedAndEndsTheTurnAlsoOnTheNextStart()
    {
        string data, gameId, wanted;
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "alice");
            (data, gameId) = (run.Data, game.GameId);
            PlayWord(run, game);
            WaitForTheBot(run, game);
            string old = game.GetCurrentGrid()[7, 7];
            BoardWord row = game.getRowWordAt(7, 7), column = game.getColWordAt(7, 7);
            // A one-letter "word" is no word, so any letter keeps it.
            System.Func<BoardWord, string, bool> keeps = (word, letter) => word.word.Length < 2
                || DictionaryWordCheck.Instance.IsValidWord(word.word.Remove(7 - word.range.min, 1).Insert(7 - word.range.min, letter));
            // Enumerable.Range over 'a' gives the codes of a to z. Letters not in the bag are
            // skipped.
            wanted = Enumerable.Range('a', 26).Select(c => ((char)c).ToString())
                .First(l => l != old && game.LetterBag.IsLetterInBag(l) && keeps(row, l) && keeps(column, l));

            UsePower(run, 2);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.MorphLetterPopup), "the power's popup");
            MorphLetterPopup popup = Popup<MorphLetterPopup>(MenuPopups.MorphLetterPopup);
            run.Do(() => popup.UseIt());
            Frames(run, 2);
            // The square holds a letter, so the tap hits its tile's collider.
            TapSquare(run, 7, 7, true);
            MorphSelectLetterContainer letters = popup.GetComponentInChildren<MorphSelectLetterContainer>();
            run.Until(() => letters.GetComponentsInChildren<SwapFreeUILetter>().Length > 0, "the letters to pick");
            // the square's own letter is not offered: picked first, it is not the one taken
            foreach (string pick in new[] { old, wanted })
            {
                run.Do(() => letters.GetComponentsInChildren<SwapFreeUILetter>().Single(l => l.letter.text == pick).GetComponent<Button>().onClick.Invoke());
                run.Do(() => letters.OnMorph());
                Frames(run, 2);
            }
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "ML"), "the power's move saved");

            Assert.Equal(wanted, game.GetCurrentGrid()[7, 7]);
            Assert.False(game.CurrentPlayer.IsLocalPlayer);
            // Turn 1 is the player's word, turn 2 the bot's, and the morph ends turn 3, so turn 4
            // comes next.
            Assert.Equal(4, game.TurnNumber);
            JSONNode move = SavedMoves(run, game).Single(m => m["Type"].Value == "ML");
            Assert.Equal((7, 7, old, wanted, true), (move["Data"]["Row"].AsInt, move["Data"]["Column"].AsInt, move["Data"]["Old"].Value,
                move["Data"]["New"].Value, move["E"].AsBool));
            Assert.Equal(wanted, SavedGame(run, game, GameRun.User.UserId)["PlayedTiles"]["r7"]["c7"]["L"].Value);
            Assert.Equal(0, SavedPlayer(run, game)["Charges"].AsArray[2].AsInt);
            run.Until(() => BoardMechanic.Instance.boardVisualCreation.gameBoard[7][7].letterTileRef.Letter == wanted, "the new letter on the board");
        }
        using (GameRun run = Reopen(data, gameId, out Game game))
        {
            Assert.Equal(wanted, game.GetCurrentGrid()[7, 7]);
            // Turn index 2 is the morph's turn (0 the player's word, 1 the bot's), and move index
            // 0 is its first move.
            var move = (MorphLetterMove)game.GetMoveForIndices(new System.Tuple<int, int>(2, 0));
            Assert.Equal(wanted, move.NewLetter);
            Assert.True(move.IsEndTurnMove);
            // the bot's turn, or the player's next one once the bot has played
            Assert.Equal(game.CurrentPlayer.IsLocalPlayer ? 5 : 4, game.TurnNumber);
            Assert.Equal(0, game.LocalPlayer.GetChargesRemaining(2));
        }
    }

    // Gus's Free Swap, cancelled in its popup then dragged again at once: it swaps the rack tiles tapped, and the turn
    // goes on
    [Fact]
    public void FreeSwapCancelledThenUsedSwapsTheTilesTapped()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "gus");
            List<string> before = game.LocalPlayer.Rack.Letters.ToList();
            UsePower(run, 0);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.SwapFreePowerPopup), "the power's popup");
            run.Do(() => Popup<SwapFreePowerPopup>(MenuPopups.SwapFreePowerPopup).Cancel());
            Frames(run, 1);
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.SwapFreePowerPopup));

            UsePower(run, 0);
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.SwapFreePowerPopup), "the power's popup again");
            SwapFreePowerPopup popup = Popup<SwapFreePowerPopup>(MenuPopups.SwapFreePowerPopup);
            run.Do(() => popup.UseIt());
            Frames(run, 2);
            TapRackTile(run, 1);
            TapRackTile(run, 4);
            run.Do(() => popup.UseIt());
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "ST"), "the power's move saved");

            JSONNode move = SavedMoves(run, game).Single(m => m["Type"].Value == "ST");
            Assert.Equal(new[] { 1, 4 }, Items(move["Data"]["RackIndexes"]).Select(i => i.AsInt));
            Assert.Equal(before.Where((l, i) => i != 1 && i != 4), game.LocalPlayer.Rack.Letters.Where((l, i) => i != 1 && i != 4));
            Assert.Equal(1, SavedPlayer(run, game)["Charges"].AsArray[0].AsInt);
            Assert.True(game.CurrentPlayer.IsLocalPlayer);
        }
    }

    [Fact]
    public void BestPlayHintShowsTheBestWordsSquaresWithTwoOfItsLetters()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "robin");

            UsePower(run, 1);
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "HBPM"), "the power's move saved");
            Assert.Equal(1, SavedPlayer(run, game)["Charges"].AsArray[1].AsInt);
            Assert.Equal(HintBestPlayEffect.TypeCode, SavedPlayer(run, game)["Effects"].AsArray[0]["Type"].Value);

            BoardWord best = null;
            run.Do(() => game.GetBestWord(word => best = word));
            run.Until(() => best != null, "the best word");
            BoardVisualCreation board = BoardMechanic.Instance.boardVisualCreation;
            // There is one hint tile per letter of the best word.
            run.Until(() => HintTiles().Count() == best.word.Length, "the hint on the board");
            foreach (LetterTile hint in HintTiles())
            {
                // A hint tile is matched to the word's letter whose square has the same world x
                // and y.
                int i = best.range.Coordinates.FindIndex(c => board.gameBoard[c.Item1][c.Item2].transform.position.x == hint.transform.position.x
                    && board.gameBoard[c.Item1][c.Item2].transform.position.y == hint.transform.position.y);
                Assert.True(hint.Letter == " " || hint.Letter == best.word.Substring(i, 1), hint.Letter + " at " + i + " of " + best.word);
            }
            // Exactly two hint tiles show a letter; the rest are blank.
            Assert.Equal(2, HintTiles().Count(hint => hint.Letter != " "));
        }
    }

    [Fact]
    public void PassForPointsAddsItsPointsAndPassesTheTurnToTheBotAlsoOnTheNextStart()
    {
        string data, gameId;
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            (data, gameId) = (run.Data, game.GameId);

            UsePower(run, 1);
            run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "PTP"), "the power's move saved");

            Assert.Equal(15, game.LocalPlayer.Score);
            Assert.False(game.CurrentPlayer.IsLocalPlayer);
            // Passing for points ends turn 1.
            Assert.Equal(2, game.TurnNumber);
            JSONNode move = SavedMoves(run, game).Single(m => m["Type"].Value == "PTP");
            Assert.True(move["E"].AsBool);
            Assert.Equal(15, SavedPlayer(run, game)["Score"].AsInt);
            Assert.Equal(0, SavedPlayer(run, game)["Charges"].AsArray[1].AsInt);
            run.Until(() => ScoreText(run, "leftPlayerScoreNotSelected") == "15", "the points shown");
        }
        // the next start reads the move back with its points, as the turn's end
        using (GameRun run = Reopen(data, gameId, out Game game))
        {
            var move = (PassTurnForPointsMove)game.GetMoveForIndices(new System.Tuple<int, int>(0, 0));
            Assert.Equal(15, move.Points);
            Assert.True(move.IsEndTurnMove);
            // the bot's turn, or the player's next one once the bot has played
            Assert.Equal(game.CurrentPlayer.IsLocalPlayer ? 3 : 2, game.TurnNumber);
            Assert.Equal(15, game.LocalPlayer.Score);
        }
    }

    // Merlin's passive (Words Aplenty): a play that makes two words scores the words and one point more
    [Fact]
    public void APassivePowerAddsToTheScoreOfAPlayThatMakesSeveralWords()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "merlin");
            PlayWord(run, game);
            WaitForTheBot(run, game);
            int score = game.LocalPlayer.Score;

            List<MoveOption> options = run.RackMoves(game);
            // a row word of the rack's letters with exactly one of them under or over a board letter, making a column word
            string[,] grid = game.GetCurrentGrid();
            // Only the rows next to a placed tile are looked at. Letter handles rows off the
            // board; the column is the tile's own, so it is always on the board.
            System.Func<System.Tuple<int, int>, bool> crosses = c => Letter(grid, c.Item1 - 1, c.Item2) != null || Letter(grid, c.Item1 + 1, c.Item2) != null;
            MoveOption option = options.First(o => o.word == o.word.ToLower() && o.range.isRow
                && o.placedIndexes.Count(i => crosses(o.range.Coordinates[i])) == 1);
            List<(int, int)> placed = option.placedIndexes.Select(i => (option.range.Coordinates[i].Item1, option.range.Coordinates[i].Item2)).ToList();
            // The copy is the board as it will be after the play. The grid itself stays as it is
            // before the play.
            var letters = (string[,])grid.Clone();
            foreach (int i in option.placedIndexes) letters[option.range.Coordinates[i].Item1, option.range.Coordinates[i].Item2] = option.word.Substring(i, 1);
            System.Tuple<int, int> cross = option.range.Coordinates[option.placedIndexes.Single(i => crosses(option.range.Coordinates[i]))];
            // From the crossing tile, this walks up and down to the column word's first and last
            // letters.
            int top = cross.Item1, bottom = cross.Item1;
            while (Letter(letters, top - 1, cross.Item2) != null) top--;
            while (Letter(letters, bottom + 1, cross.Item2) != null) bottom++;
            // Both words use WordScore, so a multiplier counts only under a tile placed now.
            int words = WordScore(game, letters, placed, option.range.Coordinates.Select(c => (c.Item1, c.Item2)))
                + WordScore(game, letters, placed, Enumerable.Range(top, bottom - top + 1).Select(r => (r, cross.Item2)));

            run.Lay(game, option);
            MoveSummary summary = game.LocalPlayer.GetProposedMove().getMoveSummary();
            Assert.Equal(2, summary.words.Count);

            run.Do(() => run.Page<InGamePage>().OnEndTurn());
            run.Until(() => !game.CurrentPlayer.IsLocalPlayer, "the word played");
            // The passive's one point comes on top of the two words' points.
            Assert.Equal(words + 1, summary.points);
            Assert.Equal(score + words + 1, game.LocalPlayer.Score);
        }
    }

    // Robin's passive (Bonus Bonus): each tile placed on a bonus square scores one more point, before the square's
    // multiplier; the tile on the centre square does not
    [Fact]
    public void ATilePlacedOnABonusSquareScoresOneMoreWithRobinsPassive()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "robin");
            SpecialBoardTileType[,] bonus = game.GetBonusTiles();
            System.Func<System.Tuple<int, int>, bool> onBonus = c => bonus[c.Item1, c.Item2] != SpecialBoardTileType.CN && bonus[c.Item1, c.Item2] != SpecialBoardTileType.None;
            // The play places fewer than seven tiles, and at least one square of the word is a
            // bonus square other than the centre.
            MoveOption option = run.RackMoves(game).First(o => o.word == o.word.ToLower() && o.placedIndexes.Count < 7 && o.range.Coordinates.Any(onBonus));
            // the first word (a tile on each of its squares): each letter's value, one more on a bonus square, x 2 or 3 on
            // DL/TL; the word x 2 or 3 on DW/TW
            int letters = 0, wordMultiplier = 1;
            for (int i = 0; i < option.word.Length; i++)
            {
                SpecialBoardTileType square = bonus[option.range.Coordinates[i].Item1, option.range.Coordinates[i].Item2];
                // The passive point is added before the letter multiplier. A letter worth 3 on DL
                // scores (3 + 1) * 2 = 8, not 3 * 2 + 1 = 7.
                letters += (GameManager.Instance.designInformation.GetLetterScore(option.word.Substring(i, 1)) + (onBonus(option.range.Coordinates[i]) ? 1 : 0))
                    * (square == SpecialBoardTileType.DL ? 2 : square == SpecialBoardTileType.TL ? 3 : 1);
                wordMultiplier *= square == SpecialBoardTileType.DW ? 2 : square == SpecialBoardTileType.TW ? 3 : 1;
            }

            run.Lay(game, option);
            PlayAndWaitForSave(run, game);
            // This is the game's first word, so the score is only this word's points.
            Assert.Equal(letters * wordMultiplier, game.LocalPlayer.Score);
            Assert.Equal(game.LocalPlayer.Score, SavedPlayer(run, game)["Score"].AsInt);
        }
    }

    // Alice's passive (Blank Value): a blank scores as the letter it stands for; and once the bag is empty the rack
    // keeps its gaps, shown with the tiles left after the bot's answer
    [Fact]
    public void ABlankScoresItsLettersValueWithAlicesPassiveAndTheRackKeepsItsGapsOnceTheBagIsEmpty()
    {
        string data, gameId;
        using (GameRun run = new GameRun())
        {
            // this seed deals c, s, g, e, a blank, d, i
            Game game = StartBotGame(run, "alice", 7);
            (data, gameId) = (run.Data, game.GameId);
        }
        // Late in the game (as the server keeps it) the bag is empty
        string file = System.IO.Path.Combine(data, "firebase-database.json");
        JSONNode database = JSON.Parse(System.IO.File.ReadAllText(file));
        foreach (JSONNode games in SocialTests.Children(database["local"]["UserGameStates"]))
            if (games["GameDetail"][gameId] != null) games["GameDetail"][gameId]["LetterBag"]["q"] = "";
        System.IO.File.WriteAllText(file, database.ToString());

        using (GameRun run = Reopen(data, gameId, out Game game))
        {
            run.Until(() => !run.Page<InGamePage>().IsEmoteScrim && RackView().GetCurrentLetters().Count == 7, "the board and the rack");
            Rack rack = game.LocalPlayer.Rack;
            // With this seed the blank (" ") sits at index 4. The drops below lay d, the blank as
            // O, g and s from the centre.
            Assert.Equal(" ", rack.Letters[4]);
            run.Drop(5, 7, 7);
            run.Drop(4, 7, 8);
            run.Do(() => Popup<BlankLettersPopup>(MenuPopups.BlankLettersPopup).GetComponentsInChildren<UILetter>().Single(l => l.tileLetter.text == "O").OnLetterPressed());
            run.Drop(2, 7, 9);
            run.Drop(1, 7, 10);
            PlayAndWaitForSave(run, game);

            DesignInformation design = GameManager.Instance.designInformation;
            // The blank on (7, 8) scores as the "o" picked in its popup: d + o + g + s.
            Assert.Equal(new[] { "d", "o", "g", "s" }.Sum(l => design.GetLetterScore(l)), game.LocalPlayer.Score);
            // The three tiles left move to the front. The four places emptied stay null because
            // the empty bag refills none.
            Assert.Equal(new[] { "c", "e", "i", null, null, null, null }, rack.Letters);
            // Each check sleeps 5 ms, so the bot's timed answer can arrive in real time while
            // frames run.
            run.Until(() => { Thread.Sleep(5); return game.CurrentPlayer.IsLocalPlayer; }, "the bot's move", 1000);
            // Only the three tiles left are shown active on the rack.
            run.Until(() => RackView().GetCurrentLetters().Count(t => t.gameObject.activeSelf) == 3, "the rack's three tiles");
        }
    }

    // Merlin's power at his turn start shows words to play: it applies before the player's first move, and is saved
    [Fact]
    public void AChampsPowerAtTheTurnStartAppliesAndIsSaved()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run, "merlin");

            JSONNode move = Assert.Single(SavedMoves(run, game));
            Assert.Equal("HM", move["Type"].Value);
            Assert.Equal(-1, move["PN"].AsInt);
            JSONNode player = SavedPlayer(run, game);
            Assert.Equal("Merlin says \"Here are some words you can play!\"", player["UnseenActions"].AsArray[0]["Message"].Value);
            Assert.Equal("HighlightPlayableMovesEffect", player["Effects"].AsArray[0]["Type"].Value);
            // The turn-start power spends no charge: all three powers still hold 2.
            Assert.Equal(new[] { 2, 2, 2 }, Enumerable.Range(0, 3).Select(i => player["Charges"].AsArray[i].AsInt));
            Assert.IsType<HighlightPlayableMovesEffect>(Assert.Single(game.LocalPlayer.ActiveEffects));
            run.Until(() => BoardMechanic.Instance.boardVisualCreation.GetComponentsInChildren<RangeOutline>().Length == 1,
                "a word's place outlined on the board");
        }
    }

    // A power does not start once it is used this turn, on the bot's turn, nor with no charge left
    [Fact]
    public void APowerDoesNotStartTwiceATurnOnTheBotsTurnOrWithNoChargeLeft()
    {
        using (GameRun run = new GameRun())
        {
            Game game = StartBotGame(run);
            UsePower(run, 2);
            run.Until(() => Uses(run, game, "3PS") == 1, "the power's move saved");

            // The second drag in the same turn is ignored. The use count stays 1, and the charge
            // count stays 1 from the first use.
            UsePower(run, 2);
            Frames(run, 30);
            Assert.Equal(1, Uses(run, game, "3PS"));
            Assert.Equal(1, game.LocalPlayer.GetChargesRemaining(2));

            UsePower(run, 1);
            run.Until(() => Uses(run, game, "PTP") == 1 && !game.CurrentPlayer.IsLocalPlayer, "the turn passed");
            // On the bot's turn Double Next Word does not start.
            UsePower(run, 0);
            Frames(run, 30);
            Assert.Equal(0, Uses(run, game, "X2"));

            WaitForTheBot(run, game);
            // Pass For Points has no charge left after its one use, so it does not start. The
            // score stays 15 and the turn stays the player's.
            UsePower(run, 1);
            Frames(run, 30);
            Assert.Equal(1, Uses(run, game, "PTP"));
            Assert.Equal(15, game.LocalPlayer.Score);
            Assert.True(game.CurrentPlayer.IsLocalPlayer);

            // the same power starts again on the player's next turn
            UsePower(run, 2);
            run.Until(() => Uses(run, game, "3PS") == 2, "the power used on the next turn");
            // The second use spends the last charge.
            Assert.Equal(0, game.LocalPlayer.GetChargesRemaining(2));
        }
    }

    static int Uses(GameRun run, Game game, string moveType) { return SavedMoves(run, game).Count(m => m["Type"].Value == moveType); }

    // Drags the power's button from the game screen and lets it go over the board, as a finger does
    internal static void UsePower(GameRun run, int power)
    {
        // Power indexes 0 to 2 match the buttons mySideSelectedpower1 to 3.
        UIPowerButtonDragDrop button = run.Page<InGamePage>().transform.Find("mySideSelectedpower" + (power + 1)).GetComponent<UIPowerButtonDragDrop>();
        BoardVisualCreation board = BoardMechanic.Instance.boardVisualCreation;
        var drag = new PointerEventData(EventSystem.current) { position = button.transform.position };
        run.Do(() => button.OnBeginDrag(drag));
        // The drag ends over the centre square, found through the board camera's screen point.
        drag.position = board.BoardCamera.boardCam.WorldToScreenPoint(board.gameBoard[7][7].transform.position);
        run.Do(() => button.OnDrag(drag));
        run.Do(() => button.OnEndDrag(drag));
    }

    // A finger's tap on a rack tile: the touch begins over it (the UI's ray hits it) for a frame
    static void TapRackTile(GameRun run, int rackIndex)
    {
        UIRackTile tile = RackView().GetRackTileForRackIndex(rackIndex);
        EventSystem.current.Hits.Add(new RaycastResult { gameObject = tile.gameObject });
        Tap(run, tile.transform.position);
    }

    // A finger's tap on a board square, or on the letter tile on it: the touch begins over it (the board camera's ray
    // hits it) for a frame
    static void TapSquare(GameRun run, int row, int column, bool onItsTile = false)
    {
        BoardVisualCreation board = BoardMechanic.Instance.boardVisualCreation;
        BoardTile square = board.gameBoard[row][column];
        Component hit = onItsTile ? square.letterTileRef : square;
        Physics.Hits = new[] { new RaycastHit { collider = hit.GetComponent<Collider>() } };
        Tap(run, board.BoardCamera.boardCam.WorldToScreenPoint(square.transform.position));
    }

    static void Tap(GameRun run, Vector3 position)
    {
        // The touch is in the Began phase for a single frame. It is cleared right after, so the
        // next frame sees no touch and no ray hits, and the tap does not repeat.
        Input.touches = new[] { new Touch { position = position, phase = TouchPhase.Began } };
        Frames(run, 1);
        Input.touches = new Touch[0];
        EventSystem.current.Hits.Clear();
        Physics.Hits = new RaycastHit[0];
    }

    // Runs frames, failing on an exception they log
    static void Frames(GameRun run, int count)
    {
        int frame = 0;
        // The postfix increment compares before it counts. With count 2 the checks see 0, 1 and 2,
        // so the condition holds on the third check, after two frames have run.
        run.Until(() => frame++ == count, count + " frames", count + 1);
    }

    // Lays the rack's shortest word from the centre and plays it; returns the word's points as the board showed them
    static int PlayWord(GameRun run, Game game)
    {
        List<int> tiles = WordFromRack(game.LocalPlayer.Rack);
        // The tiles go rightward from the centre square, the first on (7, 7).
        for (int i = 0; i < tiles.Count; i++) run.Drop(tiles[i], 7, 7 + i);
        // The points are read from the proposed move before the turn ends. A bonus applied on
        // ending the turn, such as Double Next Word, is not in them.
        int points = game.LocalPlayer.GetProposedMove().getMoveSummary().points;
        run.Do(() => run.Page<InGamePage>().OnEndTurn());
        run.Until(() => SavedMoves(run, game).Any(m => m["Type"].Value == "N"), "the word saved");
        return points;
    }

    // The bot's answer after its think time; the games' first-time offer of another game is declined
    static void WaitForTheBot(GameRun run, Game game)
    {
        run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.TutorialHelpPopup), "the offer of another game");
        run.Do(() => Popup<TutorialHelpPopup>(MenuPopups.TutorialHelpPopup).OnCancel());
        run.Until(() => { Thread.Sleep(5); return game.CurrentPlayer.IsLocalPlayer; }, "the bot's move", 1000);
        BoardTile[][] board = BoardMechanic.Instance.boardVisualCreation.gameBoard;
        // Every letter in the grid has a tile shown on its square, the scrim is gone, and the rack
        // holds seven tiles again.
        run.Until(() => Enumerable.Range(0, 15).All(r => Enumerable.Range(0, 15).All(c =>
            string.IsNullOrEmpty(game.GetCurrentGrid()[r, c]) || board[r][c].letterTileRef != null))
            && !run.Page<InGamePage>().IsEmoteScrim && RackView().GetCurrentLetters().Count == 7, "the bot's word on the board and the rack refilled");
    }

    // A word's points: its letters' values (doubled or tripled on the letter squares of the tiles placed), then the
    // word squares' multipliers under the tiles placed
    static int WordScore(Game game, string[,] grid, List<(int, int)> placed, IEnumerable<(int, int)> squares)
    {
        int letters = 0, multiplier = 1;
        foreach ((int row, int column) in squares)
        {
            // Squares under tiles already on the board count as plain. Only squares under the
            // tiles placed now apply their multipliers.
            SpecialBoardTileType bonus = placed.Contains((row, column)) ? game.GetBonusTiles()[row, column] : SpecialBoardTileType.None;
            letters += GameManager.Instance.designInformation.GetLetterScore(grid[row, column])
                * (bonus == SpecialBoardTileType.DL ? 2 : bonus == SpecialBoardTileType.TL ? 3 : 1);
            multiplier *= bonus == SpecialBoardTileType.DW ? 2 : bonus == SpecialBoardTileType.TW ? 3 : 1;
        }
        return letters * multiplier;
    }

    // The letter on a square, null when there is none or the square is off the board
    static string Letter(string[,] grid, int row, int column)
    {
        // Only the row is bounds-checked, so callers must pass a column between 0 and 14.
        return row < 0 || row > 14 || string.IsNullOrEmpty(grid[row, column]) ? null : grid[row, column];
    }

    // The hint tiles on the board (the tiles not laid on a square)
    static IEnumerable<LetterTile> HintTiles()
    {
        return BoardMechanic.Instance.boardVisualCreation.GetComponentsInChildren<LetterTile>().Where(tile => tile.boardTile == null);
    }

    // The player's next start on the same data: the main page, then the game opened from its list
    static GameRun Reopen(string data, string gameId, out Game game)
    {
        GameRun run = new GameRun(data).WelcomedBack();
        game = OpenGame(run, gameId);
        return run;
    }

    static string ScoreText(GameRun run, string name) { return run.Page<InGamePage>().transform.Find(name).GetComponent<Text>().text; }

    // Every move of the game as the backend stand-in keeps it for the player
    static IEnumerable<JSONNode> SavedMoves(GameRun run, Game game)
    {
        // The turns' moves are flattened in turn order.
        return Items(SavedGame(run, game, GameRun.User.UserId)["TurnLog"]["Turns"]).SelectMany(turn => Items(turn["Moves"]));
    }

    static JSONNode SavedPlayer(GameRun run, Game game)
    {
        // The saved player's key is "Player" followed by the player's number.
        return SavedGame(run, game, GameRun.User.UserId)["Player" + game.LocalPlayer.PlayerNumber];
    }
}
