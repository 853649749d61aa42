/*
 * Turns a serialized boost back into a Boost by reading its Type string and calling the factory
 * registered for that string.
 */
using System.Collections.Generic;
using SimpleJSON;
using System;

public class BoostManager
{
    static Dictionary<string, Func<JSONObject, Game, Boost>> constructors = null;

    private static void AddConstructor(string typeCode, Func<JSONObject, Game, Boost> constructor) {
        constructors[typeCode] = constructor;
    }

    public static Boost GetBoost(JSONObject obj, Game game)
    {
        // The table is built on the first call. A new boost subclass must be registered here, or
        // its JSON will throw below.
        if (constructors == null)
        {
            constructors = new Dictionary<string, Func<JSONObject, Game, Boost>>();
            AddConstructor(SquareBoost.TypeCode, SquareBoost.Make);
            AddConstructor(TileBoost.TypeCode, TileBoost.Make);
        }
        string moveType = obj["Type"];
        // An unregistered Type raises UnknownMoveTypeException rather than returning null.
        if (!constructors.ContainsKey(moveType)) {
            throw new UnknownMoveTypeException("Unknown Move type: " + moveType);
        }
        Boost move = constructors[moveType](obj, game);
        return move;
        
    }
}
