/*
 * Holds the game's configuration as a SimpleJSON object and reads typed values from it by dotted
 * key paths, returning the caller's default when a segment is missing. setConfig must run before
 * reads, otherwise they see an empty object. Given several JSON documents, it deep-merges them in
 * order, so later documents override earlier keys while sibling keys are kept. Arrays may also be
 * written as objects keyed Item1, Item2 and so on, which the array getters convert, and the list
 * and dictionary helpers map each child through a caller-supplied constructor.
 */
using System;
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class ConfigManager : MonoBehaviour { 
    
    private bool isLoaded;
    private JSONObject config_data = new JSONObject();


    public ConfigManager() {
    }
 
    /// <summary>
    /// A single document is used as is. For several, each is merged under a temporary "DATA" key,
    /// so the first becomes the base and later ones are folded into it, and the merged result is
    /// then unwrapped.
    /// </summary>
    public void setConfig(JSONArray _config_data)
    {
        if (_config_data.Count == 1)
        {
            config_data = _config_data[0].AsObject;
        } else {
            config_data = new JSONObject();

            foreach (JSONNode n in _config_data)
            {
                DoMerge(config_data, n, "DATA");
            }

            config_data = config_data["DATA"].AsObject;
        } 
    }

    /// <summary>
    /// Recurses only when both the incoming node and the existing value at key are objects;
    /// anything else, arrays included, replaces the existing value whole. Example: merging
    /// {a:{b:3},d:4} into {a:{b:1,c:2}} gives {a:{b:3,c:2},d:4}.
    /// </summary>
    private void DoMerge(JSONObject cfg, JSONNode node, string key) {

        if (node.IsObject && cfg[key] != null && cfg[key].IsObject) {

            JSONObject original_object = node.AsObject;
            JSONObject merged_node = cfg[key].AsObject;
            
            foreach(KeyValuePair<string, JSONNode> kvp in original_object)
            {
                DoMerge(merged_node, kvp.Value, kvp.Key);
            }
        } else {
            cfg[key] = node;
        }
    }
 
    /// <summary>
    /// A path such as "ui.colors.bg" is split on dots and walked one object level per segment. The
    /// first missing segment returns null, which every getter treats as "use the default".
    /// </summary>
    private JSONNode getValue(string keyPath) {
        string[] keys = keyPath.Split('.');
        JSONNode value = config_data;

        foreach (var key in keys) {
            if (value.AsObject[key] == null) {
                return null;
            }

            value = value.AsObject[key];
        }

        return value;
    }
 
    /// <summary>
    /// The default applies only when the path is missing. A present node is returned as its Value
    /// text, and the numeric and bool getters below convert the same way through SimpleJSON's As
    /// properties.
    /// </summary>
    public string GetString(string keyPath, string def = "") {
        JSONNode value = getValue(keyPath);

        if (value == null) {
            return def;
        }

        return value.Value;
    }
 
    public int GetInt(string keyPath, int def = default(int)) {
        JSONNode value = getValue(keyPath);

        if (value == null) {
            return def;
        }

        return value.AsInt;
    }
 
    public float GetFloat(string keyPath, float def = default(float)) {
        JSONNode value = getValue(keyPath);

        if (value == null) {
            return def;
        }

        return value.AsFloat;
    }
 
    public bool GetBool(string keyPath, bool def = default(bool)) {
        JSONNode value = getValue(keyPath);

        if (value == null) {
            return def;
        }

        return value.AsBool;
    }

    /// <summary>
    /// A missing path yields a new empty object rather than null, so GetList and GetDict can
    /// iterate without checks.
    /// </summary>
    public JSONObject GetJsonObject (string keyPath) {
        JSONNode value = getValue(keyPath);

        if (value == null) {
            return new JSONObject();
        }

        return value.AsObject;
    }

    public JSONObject GetJsonObject (string keyPath, JSONObject def) {
        JSONNode value = getValue(keyPath);

        if (value == null) {
            return def;
        }

        return value.AsObject;
    }

    /// <summary>
    /// An array node is returned directly and an Item-keyed object is converted by ConvertToArray.
    /// Any other value, or a missing path, gives an empty array.
    /// </summary>
    public JSONArray GetJsonArray (string keyPath) {
        JSONNode value = getValue(keyPath);

        if (value == null) {
            return new JSONArray();
        }

        if (value.IsArray) {
            return value.AsArray;
        } else if (value.IsObject) {
            JSONObject obj = value.AsObject;

            return ConvertToArray(obj);
        } else {
            return new JSONArray();
        }
    }

    /// <summary>
    /// Same as the overload above, except that the caller's default replaces the empty array for a
    /// missing path or a scalar value.
    /// </summary>
    public JSONArray GetJsonArray (string keyPath, JSONArray def) {
        JSONNode value = getValue(keyPath);

        if (value == null) {
            return def;
        }

        if (value.IsArray) {
            return value.AsArray;
        } else if (value.IsObject) {
            JSONObject obj = value.AsObject;

            return ConvertToArray(obj);
        } else {
            return def;
        }
    }

    public Color GetColor(string keyPath)
    {
        return GetColor(keyPath, Color.white);
    }

    /// <summary>
    /// Missing, empty or unparsable strings return def. Parsing uses Unity's ColorUtility, which
    /// accepts forms such as "#RRGGBB".
    /// </summary>
    public Color GetColor(string keyPath, Color def)
    {
        string value = GetString(keyPath, string.Empty);

        if (string.IsNullOrEmpty(value)) {
            return def;
        }

        Color outColor;
        if (ColorUtility.TryParseHtmlString(value, out outColor)) {
            return outColor;
        }

        return def;
    }

    /// <summary>
    /// Numbering starts at 1 and stops at the first gap, so {Item1:x,Item2:y,Item4:z} gives [x,y]
    /// and an Item0 key is ignored.
    /// </summary>
    public static JSONArray ConvertToArray(JSONObject obj) {
        JSONArray array = new JSONArray();

        for (int i = 1; obj["Item" + i] != null; ++i) {
            array.Add(obj["Item" + i]);
        }

        return array;
    }

    /// <summary>
    /// Iterates the object's key/value pairs, so a missing path yields an empty list.
    /// </summary>
    public List<T> GetList<T>(string keyPath, Func<KeyValuePair<string, JSONNode>, T> constructor)
    {      
        List<T> items = new List<T>();
        JSONObject node = GetJsonObject(keyPath);

        foreach (KeyValuePair<string, JSONNode> kvp in node) {         
            items.Add(constructor(kvp));
        }
      
        return items; 
    }

    /// <summary>
    /// Walks array elements, including an Item-keyed object that GetJsonArray has converted.
    /// </summary>
    public List<T> GetList<T>(string keyPath,  Func<JSONNode, T> constructor)
    {      
        List<T> items = new List<T>();
        JSONArray node = GetJsonArray(keyPath);

        foreach (JSONNode child in node) {         
            items.Add(constructor(child));
        }
      
        return items; 
    }

    /// <summary>
    /// Keys come from the JSON object, and each value is built from the full pair.
    /// </summary>
    public Dictionary<string, T> GetDict<T>(string keyPath, Func<KeyValuePair<string, JSONNode>, T> constructor)
    {      
        Dictionary<string, T> items = new Dictionary<string, T>();
        JSONObject node = GetJsonObject(keyPath);

        foreach (KeyValuePair<string, JSONNode> kvp in node) {         
            items.Add(kvp.Key, constructor(kvp));
        }
      
        return items; 
    }

}
