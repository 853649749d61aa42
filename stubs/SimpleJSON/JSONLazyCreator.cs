// Stand-in for the SimpleJSON library: what a missing key or index gives. It compares equal to null and reads as
// empty/0/false; writing a key into it (or into its AsObject/AsArray) makes it a real object/array under its parent.
using System.Text;

namespace SimpleJSON
{
    internal class JSONLazyCreator : JSONNode
    {
        private JSONNode parent;
        private string key;

        // parent null: a missing array index, which nothing is attached to.
        internal JSONLazyCreator(JSONNode aParent, string aKey)
        {
            parent = aParent;
            key = aKey;
        }

        internal void Set(JSONNode node)
        {
            if (!(parent is null))
                parent[key] = node;
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { new JSONObject(this)[aKey] = value; }
        }

        internal override bool IsNullLike { get { return true; } }

        public override JSONObject AsObject { get { return new JSONObject(this); } }

        public override JSONArray AsArray { get { return new JSONArray(this); } }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
