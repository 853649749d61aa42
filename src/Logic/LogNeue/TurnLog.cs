/*
 * Keeps the game's history as a list of turns, each holding a list of moves. From that list it
 * derives the current turn number, the local player's own turn count and the next move's position
 * within the turn. New moves go through addMove, which opens a new turn whenever the latest one
 * has ended. The log round-trips through JSON under the Turns key.
 */
using SimpleJSON;
using System.Collections.Generic;
using System;

public class TurnLog
{
    #region Fields

    Game game;
    List<Turn> turns;

    #endregion

    #region Constructors

    public TurnLog(Game _game)
    {
        this.turns = new List<Turn>();
        this.game = _game;
    }

    public TurnLog(JSONObject obj, Game _game)
    {
        this.turns = new List<Turn>();
        this.game = _game;

        var trns = obj["Turns"].AsArray;
        foreach (JSONObject item in trns)
        {
            this.turns.Add(new Turn(item, this.game));
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Counts the ended turns plus one. With 3 turns whose last has ended, the result is 3+1-0 = 4;
    /// if the last is still open, it is 3+1-1 = 3. An empty log is on turn 1.
    /// </summary>
    public int TurnNumber
    {
        get
        {
            if (this.turns.Count == 0)
            {
                return 1;
            }
            else
            {
                var t = this.turns[this.turns.Count - 1];
                return this.turns.Count + 1 - (this.turns[this.turns.Count - 1].IsEnded ? 0 : 1);
            }
        }
    }

    /// <summary>
    /// Treats turns as alternating, starting with player 1, who owns the odd turn numbers. At turn
    /// 5, player 1 is on its 3rd turn ((5+1)/2) and the other player is on its 2nd (5/2).
    /// </summary>
    public int LocalPlayerTurnNumber
    {
        get
        {
            int n = this.TurnNumber;
            if (this.game.LocalPlayer.PlayerNumber == 1)
            {
                return (n + 1)/2;
            }
            else
            {
                return n/2;
            }
        }
    }

    /// <summary>
    /// This is the position the next move would take. It is 1 when there are no turns or the last
    /// turn has ended, and otherwise one past the moves already in the open turn.
    /// </summary>
    public int MoveNumberThisTurn
    {
        get
        {
            if (this.turns.Count == 0)
            {
                return 1;
            }
            var lastT = this.turns[this.turns.Count - 1];
            if (lastT.IsEnded)
            {
                return 1;
            }
            else
            {
                return lastT.Moves.Count + 1;
            }
        }
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject j = new JSONObject();
            JSONArray trns = new JSONArray();
            foreach (Turn t in this.turns)
            {
                trns.Add(t.AsJSONObject);
            }
            j["Turns"] = trns;
            return j;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The very first turn is always given to player 1, whoever made m. Later turns open for m's
    /// player, and only once the previous turn has ended.
    /// </summary>
    public void addMove(Move m)
    {
        if (this.turns.Count == 0)
        {
            this.turns.Add(new Turn(this.game.getPlayerNumber(1)));
        }
        var t = this.turns[this.turns.Count - 1];
        if (t.IsEnded)
        {
            this.turns.Add(new Turn(m.Player));
            t = this.turns[this.turns.Count - 1];
        }
        t.AddMove(m);
    }

    public void addTurn(Turn t)
    {
        this.turns.Add(t);
    }

    /// <summary>
    /// Returns the largest GetLastMoveTime among the player's end-turn moves across all turns, or
    /// -1 when the player has none.
    /// </summary>
    public long GetLastEndTurnMoveTime(Player player)
    {
        long val = -1;

        foreach (Turn turn in this.turns)
        {
            foreach (Move m in turn.Moves)
            {
                if (m.Player == player)
                {
                    if (m.IsEndTurnMove)
                    {
                        long moveTime = m.GetLastMoveTime();
                        if (moveTime > val)
                        {
                            val = moveTime;
                        }
                    }
                }
            }
        }

        return val;
    }

    /// <summary>
    /// Returns (turn index, move index) for the latest move. An empty log makes the list lookup
    /// throw, and an empty last turn gives a move index of -1.
    /// </summary>
    public Tuple<int, int> GetLastMoveIndices()
    {
        var turn = this.turns[this.turns.Count - 1];
        int moveIndex = turn.Moves.Count;
        return new Tuple<int, int>(this.turns.Count - 1, moveIndex - 1);
    }

    /// <summary>
    /// This reverses GetLastMoveIndices: Item1 picks the turn and Item2 picks the move within it.
    /// </summary>
    public Move GetMoveForIndices(Tuple<int, int> indices)
    {
        var turn = this.turns[indices.Item1];
        return turn.Moves[indices.Item2];
    }

    /// <summary>
    /// Walks back from the newest turn, counting turns whose last move is a pass. It stops at the
    /// first turn that is empty or ends any other way; for example, turns ending pass, move, pass,
    /// pass give 2.
    /// </summary>
    public int GetConsecutivePasses()
    {
        var passNum = 0;
        for (int i = this.turns.Count - 1; i >= 0; --i)
        {
            var turn = this.turns[i];
            var moves = turn.Moves;
            if (moves.Count > 0 && moves[moves.Count - 1].GetTypeCode() == PassMove.TypeCode)
            {
                passNum++;
            }
            else
            {
                break;
            }
        }

        return passNum;
    }

    #endregion
}
