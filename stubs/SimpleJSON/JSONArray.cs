// Stand-in for the SimpleJSON library: a JSON array, enumerated as JSONNode.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    public class JSONArray : JSONNode
    {
        private List<JSONNode> list = new List<JSONNode>();

        // A placeholder (AsArray of a missing key or of a non-array) compares equal to null until something is
        // added to it; then it becomes a real array, attached under the missing key when there was one.
        private bool placeholder;
        private JSONLazyCreator owner;

        public JSONArray()
        {
        }

        internal JSONArray(JSONLazyCreator aOwner)
        {
            placeholder = true;
            owner = aOwner;
        }

        // An index out of range gives a missing node (equal to null).
        public JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONLazyCreator(null, null); }
            set { list[aIndex] = value is null || value is JSONLazyCreator ? new JSONNull() : value; }
        }

        public int Count { get { return list.Count; } }

        public override bool IsArray { get { return true; } }

        internal override bool IsNullLike { get { return placeholder; } }

        public override bool AsBool { get { return !placeholder; } }

        public override JSONArray AsArray { get { return this; } }

        public void Add(JSONNode aItem)
        {
            if (placeholder)
            {
                placeholder = false;
                if (!(owner is null))
                    owner.Set(this);
            }
            list.Add(aItem is null || aItem is JSONLazyCreator ? new JSONNull() : aItem);
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                list[i].WriteTo(sb);
            }
            sb.Append(']');
        }
    }
}
