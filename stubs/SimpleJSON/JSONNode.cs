// Stand-in for the SimpleJSON library: the base of every JSON value (indexers, As*/Is*, conversions, null equality).
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public abstract class JSONNode
    {
        public virtual JSONNode this[string aKey]
        {
            // A missing key on any node, not only an object, gives a lazy creator that is equal to
            // null; SimpleJSON's base indexer returns plain null here.
            get { return new JSONLazyCreator(this, aKey); }
            set { }
        }

        public virtual string Value { get { return ""; } }

        public virtual bool IsNull { get { return false; } }
        public virtual bool IsArray { get { return false; } }
        public virtual bool IsObject { get { return false; } }
        public virtual bool IsNumber { get { return false; } }
        public virtual bool IsString { get { return false; } }
        public virtual bool IsBoolean { get { return false; } }

        // True for a missing key, the JSON literal null and a placeholder container: they compare equal to null.
        internal virtual bool IsNullLike { get { return false; } }

        public virtual double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        public int AsInt
        {
            get
            {
                int i;
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : (int)AsDouble;
            }
        }

        public float AsFloat { get { return (float)AsDouble; } }

        public virtual bool AsBool
        {
            get
            {
                bool b;
                return bool.TryParse(Value, out b) ? b : !string.IsNullOrEmpty(Value);
            }
        }

        // A node that is not an object gives an empty placeholder object that compares equal to null.
        public virtual JSONObject AsObject { get { return new JSONObject(null); } }

        /// <summary>
        /// Also a placeholder rather than SimpleJSON's null for a node that is not an array, so
        /// calling Add on it does not throw.
        /// </summary>
        public virtual JSONArray AsArray { get { return new JSONArray(null); } }

        public static JSONNode Parse(string aJSON)
        {
            return JSONParser.Parse(aJSON);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal abstract void WriteTo(StringBuilder sb);

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static implicit operator JSONNode(string s)
        {
            return s is null ? (JSONNode)new JSONNull() : new JSONString(s);
        }

        public static implicit operator string(JSONNode d)
        {
            return d is null || d.IsNullLike ? null : d.Value;
        }

        public static implicit operator JSONNode(int n) { return new JSONNumber(n); }
        public static implicit operator int(JSONNode d) { return d is null ? 0 : d.AsInt; }

        // A float keeps its shortest decimal form (0.1f is written 0.1).
        public static implicit operator JSONNode(float n)
        {
            return new JSONNumber(double.Parse(n.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
        }
        public static implicit operator float(JSONNode d) { return d is null ? 0 : d.AsFloat; }

        public static implicit operator JSONNode(double n) { return new JSONNumber(n); }
        public static implicit operator double(JSONNode d) { return d is null ? 0 : d.AsDouble; }

        public static implicit operator JSONNode(bool b) { return new JSONBool(b); }
        public static implicit operator bool(JSONNode d) { return !(d is null) && d.AsBool; }

        // A missing key, the JSON null and a placeholder container equal null; a value equals the text of its Value.
        public static bool operator ==(JSONNode a, string b)
        {
            if (a is null || a.IsNullLike)
                return b is null;
            // SimpleJSON's == takes any object and, past the null cases, compares by reference, so
            // a node there never equals a string; here a non-container equals the text of its
            // Value.
            return !(b is null) && !a.IsObject && !a.IsArray && a.Value == b;
        }

        public static bool operator !=(JSONNode a, string b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is null || obj is string ? this == (string)obj : ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
