// The Firebase stand-in's own part (not a Firebase API): values as the Realtime Database keeps them. A node is a
// Dictionary<string, object> (never empty), a long, a double, a bool or a string; lists are kept as nodes keyed
// "0".."n-1" and written back as JSON arrays; the server timestamp placeholders become the time in ms. Also the
// JSON reading and writing of the stand-in's files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Firebase
{
    internal static class JsonTree
    {
        public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (long)FirebaseApp.ClockAhead.TotalMilliseconds; } }

        // Firebase's key order: keys that are 32-bit integers first, by value; then the others, ordinally.
        public static int CompareKeys(string a, string b)
        {
            bool aInt = int.TryParse(a, out int ai);
            bool bInt = int.TryParse(b, out int bi);
            if (aInt && bInt) return ai.CompareTo(bi);
            if (aInt != bInt) return aInt ? -1 : 1;
            return string.CompareOrdinal(a, b);
        }

        public static List<string> SortedKeys(Dictionary<string, object> node)
        {
            List<string> keys = node.Keys.ToList();
            keys.Sort(CompareKeys);
            return keys;
        }

        /// <summary>A value given by a caller, in the form the database keeps (null when it holds nothing).</summary>
        public static object Normalize(object value, long now)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    // A string equal to "ServerValue.Timestamp" also becomes the time in this
                    // stub, while Firebase would keep such a string as ordinary text.
                    return s == "ServerValue.Timestamp" ? (object)now : s;
                case bool b:
                    return b;
                case int _:
                case long _:
                case short _:
                case byte _:
                case uint _:
                    return Convert.ToInt64(value);
                case float f:
                    return Number(f);
                case double d:
                    return Number(d);
                case decimal m:
                    return Number((double)m);
                case IDictionary dict:
                    // Any dictionary holding ".sv" becomes the time here, whatever that key's
                    // value is; in Firebase, {".sv": {"increment": n}} adds n to the stored number
                    // instead of writing a timestamp.
                    if (dict.Contains(".sv")) return now;
                    var node = new Dictionary<string, object>();
                    foreach (DictionaryEntry entry in dict)
                    {
                        object child = Normalize(entry.Value, now);
                        if (child != null) node[entry.Key.ToString()] = child;
                    }
                    return node.Count == 0 ? null : node;
                case IEnumerable list:
                    var items = new Dictionary<string, object>();
                    int i = 0;
                    foreach (object item in list)
                    {
                        object child = Normalize(item, now);
                        if (child != null) items[i.ToString()] = child;
                        i++;
                    }
                    return items.Count == 0 ? null : items;
                default:
                    throw new ArgumentException("Unsupported type for the database: " + value.GetType());
            }
        }

        static object Number(double d)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 9007199254740992d) return (long)d;
            return d;
        }

        public static object Clone(object node)
        {
            if (!(node is Dictionary<string, object> dict)) return node;
            var copy = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kvp in dict) copy[kvp.Key] = Clone(kvp.Value);
            return copy;
        }

        /// <summary>
        /// Only keys running 0 to n-1 without a gap count as a list in this stub; Firebase also
        /// gives an array when more than half of the keys from 0 to the largest are present, so a
        /// node keyed "0" and "2" stays a dictionary here but is an array with a null at index 1 in
        /// Firebase.
        /// </summary>
        static bool IsList(Dictionary<string, object> node)
        {
            if (node.Count == 0) return false;
            for (int i = 0; i < node.Count; i++)
                if (!node.ContainsKey(i.ToString())) return false;
            return true;
        }

        /// <summary>A node as DataSnapshot.Value gives it: Dictionary<string, object> or List<object> for containers.</summary>
        public static object ToValue(object node)
        {
            if (!(node is Dictionary<string, object> dict)) return node;
            if (IsList(dict))
            {
                var list = new List<object>();
                for (int i = 0; i < dict.Count; i++) list.Add(ToValue(dict[i.ToString()]));
                return list;
            }
            var value = new Dictionary<string, object>();
            foreach (string key in SortedKeys(dict)) value[key] = ToValue(dict[key]);
            return value;
        }

        // ---- JSON ----

        public static object Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                return Read(doc.RootElement);
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var node = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) node[p.Name] = Read(p.Value);
                    return node;
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(Read).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Write(object node)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(writer, node);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static void Write(Utf8JsonWriter writer, object node)
        {
            switch (node)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case string s:
                    writer.WriteStringValue(s);
                    break;
                case bool b:
                    writer.WriteBooleanValue(b);
                    break;
                case long l:
                    writer.WriteNumberValue(l);
                    break;
                case double d:
                    writer.WriteNumberValue(d);
                    break;
                case Dictionary<string, object> dict when IsList(dict):
                    writer.WriteStartArray();
                    for (int i = 0; i < dict.Count; i++) Write(writer, dict[i.ToString()]);
                    writer.WriteEndArray();
                    break;
                case Dictionary<string, object> dict:
                    writer.WriteStartObject();
                    foreach (string key in SortedKeys(dict))
                    {
                        writer.WritePropertyName(key);
                        Write(writer, dict[key]);
                    }
                    writer.WriteEndObject();
                    break;
            }
        }
    }
}
