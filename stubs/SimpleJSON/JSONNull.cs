// Stand-in for the SimpleJSON library: the JSON literal null (compares equal to null).
using System.Text;

namespace SimpleJSON
{
    internal class JSONNull : JSONNode
    {
        public override bool IsNull { get { return true; } }

        internal override bool IsNullLike { get { return true; } }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
