/*
 * Records one player's turn as an ordered list of moves and writes it back to JSON along with the
 * player's number. A turn is either built up live from a player or rebuilt from saved JSON. It
 * counts as ended once its last move is an end-turn move, and TurnLog relies on that to decide
 * when to open a new turn.
 */
using SimpleJSON;
using System.Collections.Generic;

public class Turn
{
    #region Fields

    List<Move> moves;
    Player player;
    Game game;

    #endregion

    #region Constructors

    public Turn(Player _player)
    {
        this.moves = new List<Move>();
        this.player = _player;
        this.game = this.player.Game;
    }

    /// <summary>
    /// Decodes each entry of Moves through Move.getMove against the given game. The player comes
    /// from PlayerNumber when that key is present, otherwise from the first move. With neither, the
    /// player stays null.
    /// </summary>
    public Turn(JSONObject obj, Game _game)
    {
        this.game = _game;
        this.moves = new List<Move>();

        var mvs = obj["Moves"].AsArray;
        foreach (JSONObject item in mvs)
        {
            this.moves.Add(Move.getMove(item, this.game));
        }

        if (obj["PlayerNumber"] != null)
        {
            int playerNumber = obj["PlayerNumber"];
            this.player = this.game.getPlayerNumber(playerNumber);
        }
        else if (this.moves.Count > 0)
        {
            this.player = this.moves[0].Player;
        }
    }

    #endregion

    #region Properties

    public Player Player
    {
        get
        {
            return this.player;
        }
    }

    public Game Game
    {
        get
        {
            return this.game;
        }
    }

    public List<Move> Moves
    {
        get
        {
            return this.moves;
        }
    }

    /// <summary>
    /// An empty turn is never ended. Otherwise only the last move decides, so an end-turn move
    /// earlier in the list does not end the turn.
    /// </summary>
    public bool IsEnded
    {
        get
        {
            if (this.moves.Count == 0)
            {
                return false;
            }
            else
            {
                return this.moves[this.moves.Count - 1].IsEndTurnMove;
            }
        }
    }

    #endregion

    #region Methods

    public void AddMove(Move m)
    {
        this.moves.Add(m);
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject j = new JSONObject();
            JSONArray mvs = new JSONArray();
            foreach (Move mv in this.moves)
            {
                mvs.Add(mv.AsJSONObject);
            }
            j["Moves"] = mvs;
            // PlayerNumber is always written, so a reloaded turn takes its player from this key
            // rather than from its first move.
            j["PlayerNumber"] = this.player.PlayerNumber;
            return j;
        }
    }

    public void addMove(Move m)
    {
        moves.Add(m);
    }

    #endregion
}
