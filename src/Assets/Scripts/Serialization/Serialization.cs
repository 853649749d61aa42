/*
 * Static helpers convert between C# collections and SimpleJSON arrays and objects, each returning
 * a new container filled in the source's enumeration order. The generic overloads map each element
 * through a caller-supplied function, so the caller decides how an element is encoded or decoded.
 * The string and int overloads add elements directly, relying on SimpleJSON's implicit conversions
 * between its nodes and primitive values. List order is preserved both ways, while arrays built
 * from a HashSet follow the set's enumeration order.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class Serialization
{
    public static JSONArray ConvertToJsonArray<T>(List<T> list, Func<T, JSONNode> mapFunc)
    {
        var array = new JSONArray();
        foreach (var elt in list)
        {
            array.Add(mapFunc(elt));
        }

        return array;
    }

    public static JSONArray ConvertToJsonArray<T>(HashSet<T> set, Func<T, JSONNode> mapFunc)
    {
        JSONArray array = new JSONArray();
        foreach (var elt in set)
        {
            array.Add(mapFunc(elt));
        }

        return array;
    }

    /// <summary>
    /// Inverse of the generic list conversion: each node goes through mapFunc, and the result keeps
    /// array order.
    /// </summary>
    public static List<T> ConvertFromJsonArray<T>(JSONArray list, Func<JSONNode, T> mapFunc)
    {
        List<T> ret = new List<T>();
        foreach (JSONNode jsonObj in list)
        {
            ret.Add(mapFunc(jsonObj));
        }

        return ret;
    }

    public static JSONArray ConvertSetToJsonArray(HashSet<string> set)
    {
        JSONArray array = new JSONArray();
        foreach (var elt in set)
        {
            array.Add(elt);
        }

        return array;
    }

    /// <summary>
    /// Each node is turned into a string by implicit conversion, and duplicates collapse, so
    /// ["a","a"] gives a one-entry set.
    /// </summary>
    public static HashSet<string> ConvertSetFromJsonArray(JSONArray list)
    {
        HashSet<string> ret = new HashSet<string>();
        foreach (JSONNode node in list)
        {
            ret.Add(node);
        }

        return ret;
    }

    public static JSONArray ConvertToJsonArray(List<string> list)
    {
        var array = new JSONArray();
        foreach (var elt in list)
        {
            array.Add(elt);
        }

        return array;
    }

    public static JSONArray ConvertToJsonArray(List<int> list)
    {
        var array = new JSONArray();
        foreach (var elt in list)
        {
            array.Add(elt);
        }

        return array;
    }

    /// <summary>
    /// Each node becomes its string form through SimpleJSON's implicit conversion.
    /// </summary>
    public static List<string> ConvertFromJsonArray(JSONArray list)
    {
        List<string> ret = new List<string>();
        foreach (JSONNode str in list)
        {
            ret.Add(str);
        }

        return ret;
    }

    /// <summary>
    /// Keys are copied unchanged, and mapFunc sees the whole pair, so a value's encoding may depend
    /// on its key.
    /// </summary>
    public static JSONObject ConvertToJsonObject<T>(Dictionary<string, T> dict, Func<KeyValuePair<string, T>, JSONNode> mapFunc)
    {
        var jobj = new JSONObject();
        foreach (var elt in dict)
        {
            jobj.Add(elt.Key, mapFunc(elt));
        }

        return jobj;
    }

    /// <summary>
    /// Rebuilds a dictionary keyed by the JSON object's keys, with each value produced by mapFunc
    /// from the full pair.
    /// </summary>
    public static Dictionary<string, T> ConvertFromJsonObject<T>(JSONObject jobj, Func<KeyValuePair<string, JSONNode>, T> mapFunc)
    {
        var dict = new Dictionary<string, T>();
        foreach (KeyValuePair<string, JSONNode> elt in jobj)
        {
            dict.Add(elt.Key, mapFunc(elt));
        }

        return dict;
    }
}
