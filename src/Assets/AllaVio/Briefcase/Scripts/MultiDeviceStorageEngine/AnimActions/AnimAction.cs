/*
 * Base for recorded animation events of a game, either read back from JSON or created during play.
 * getAnimAction looks up the JSON Type code in a lazily built table of subclass factories and
 * calls the matching one. Subclasses supply their type code and AsJSONObject, while getBaseJson
 * writes the shared Type, New, TS and PN fields.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public abstract class AnimAction
{
    protected long timestamp;
    protected int playerNumber;
    protected Game game;

    protected bool unseen;

    private static Dictionary<string, System.Func<JSONObject, Game, Player, AnimAction>> constructors = null;

    public AnimAction(JSONObject obj, Game _game, Player _player)
    {
        // A missing TS gives -1. Values above 10000000000 are treated as milliseconds, and smaller
        // values as seconds that get scaled, so 1500000000.5 becomes 1500000000500.
        if (obj["TS"] == null)
        {
            timestamp = -1;
        }
        else
        {
            double ts = obj["TS"].AsDouble;
            if (ts > 10000000000L)
            {
                timestamp = (long)ts;
            }
            else
            {
                //old format, number in seconds
                timestamp = (long)(ts * 1000.0);
            }
        }

        unseen = obj["New"].AsBool;

        // When PN is absent, the player number comes from the supplied player.
        if (obj["PN"] == null)
        {
            playerNumber = _player.PlayerNumber;
        }
        else
        {
            playerNumber = obj["PN"];
        }
        game = _game;
    }



    /// <summary>
    /// Actions created during play start unseen with timestamp 0, which getBaseJson writes as the
    /// string ServerValue.Timestamp.
    /// </summary>
    public AnimAction(Game _game, Player _player)
    {
        playerNumber = _player.PlayerNumber;
        game = _game;
        unseen = true;
    }

    public Game Game =>
        game;

    /// <summary>
    /// Looked up through the game on each access, so after SetNewGame it returns that game's player
    /// with the same number.
    /// </summary>
    public Player Player =>
        game.getPlayerNumber(playerNumber);

    public bool Seen
    {
        get => !unseen;
        set => unseen = !value;
    }

    public long Timestamp =>
        timestamp;

    public abstract JSONObject AsJSONObject { get; }

    public abstract string GetTypeCode();

    private static void AddConstructor(string typeCode, System.Func<JSONObject, Game, Player, AnimAction> constructor)
    {
        constructors[typeCode] = constructor;
    }

    public static AnimAction getAnimAction(JSONObject obj, Game game, Player player)
    {
        // Built on the first call and reused afterwards; each new subclass needs an entry here.
        if (constructors == null)
        {
            constructors = new Dictionary<string, System.Func<JSONObject, Game, Player, AnimAction>>();

            //add constructors for each type here
            constructors.Add(EmoteAnimAction.TypeCode, EmoteAnimAction.Make);
            constructors.Add(PowerUseAnimAction.TypeCode, PowerUseAnimAction.Make);
            constructors.Add(MoveMadeAnimAction.TypeCode, MoveMadeAnimAction.Make);
        }

        string typeCode = obj["Type"];
        // An unregistered or missing Type throws UnknownAnimActionTypeException.
        if (!constructors.ContainsKey(typeCode))
        {
            throw new UnknownAnimActionTypeException("Unknown AnimAction type: " + typeCode);
        }
        AnimAction retval = constructors[typeCode](obj, game, player);
        return retval;
    }

    public JSONObject getBaseJson()
    {
        JSONObject retval = new JSONObject();
        retval["Type"] = GetTypeCode();
        // New is written only while the action is unseen, so seen actions omit the key.
        if (unseen)
        {
            retval["New"] = unseen;
        }
        if (timestamp == 0)
        {
            retval["TS"] = ("ServerValue.Timestamp");
        }
        else
        {
            // All other timestamps, including -1, are written as strings.
            retval["TS"] = (timestamp.ToString());
        }
        retval["PN"] = ((int)playerNumber);
        return retval;
    }

    public void SetNewGame(Game newGame)
    {
        game = newGame;
    }
}
