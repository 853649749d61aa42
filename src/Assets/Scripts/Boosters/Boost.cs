/*
 * Base for boosts that carry an int TTL and a Game reference. Subclasses supply a type code and
 * their own JSON form built on getBaseJson, so every serialized boost has the Type and TTL keys
 * that BoostManager reads back.
 */
using System;
using SimpleJSON;
using UnityEngine;

public abstract class Boost
{
    private int ttl;
    protected Game game;

    public Boost(JSONObject obj, Game _game)
    {
        ttl = obj["TTL"].AsInt;
        game = _game;
    }

    public Boost(int _ttl, Game _game)
    {
        game = _game;
        ttl = _ttl;
    }

    public int TTL
    {
        get
        {
            return ttl;
        }
        set
        {
            ttl = value;
        }
    }

    public Game Game
    {
        get
        {
            return game;
        }
    }

    /// <summary>
    /// Returns only the shared keys; subclasses add a Data object to it.
    /// </summary>
    public JSONObject getBaseJson()
    {
        JSONObject result = new JSONObject();
        result["Type"] = GetTypeCode();
        result["TTL"] = ttl;
        return result;
    }

    public abstract JSONObject AsJSONObject { get; }
    public abstract string GetTypeCode();
}
