// Stand-in for the SimpleJSON library: a JSON object, keys kept in insertion order, enumerated as KeyValuePair<string, JSONNode>.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    public class JSONObject : JSONNode
    {
        private OrderedDictionary<string, JSONNode> dict = new OrderedDictionary<string, JSONNode>();

        // A placeholder (AsObject of a missing key or of a non-object) compares equal to null until something is
        // written into it; then it becomes a real object, attached under the missing key when there was one.
        private bool placeholder;
        private JSONLazyCreator owner;

        public JSONObject()
        {
        }

        internal JSONObject(JSONLazyCreator aOwner)
        {
            placeholder = true;
            owner = aOwner;
        }

        // A missing key gives the lazy node; storing null or a missing node stores the JSON null.
        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                return dict.TryGetValue(aKey, out node) ? node : new JSONLazyCreator(this, aKey);
            }
            set
            {
                if (placeholder)
                {
                    placeholder = false;
                    if (!(owner is null))
                        owner.Set(this);
                }
                dict[aKey] = value is null || value is JSONLazyCreator ? new JSONNull() : value;
            }
        }

        public override bool IsObject { get { return true; } }

        internal override bool IsNullLike { get { return placeholder; } }

        public override bool AsBool { get { return !placeholder; } }

        public override JSONObject AsObject { get { return this; } }

        public void Add(string aKey, JSONNode aItem)
        {
            this[aKey] = aItem;
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return dict.GetEnumerator();
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> kvp in dict)
            {
                if (!first)
                    sb.Append(',');
                first = false;
                WriteString(sb, kvp.Key);
                sb.Append(':');
                kvp.Value.WriteTo(sb);
            }
            sb.Append('}');
        }
    }
}
