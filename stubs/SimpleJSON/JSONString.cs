// Stand-in for the SimpleJSON library: a JSON string value.
using System.Text;

namespace SimpleJSON
{
    internal class JSONString : JSONNode
    {
        private string data;

        internal JSONString(string aData)
        {
            data = aData;
        }

        public override bool IsString { get { return true; } }

        public override string Value { get { return data; } }

        internal override void WriteTo(StringBuilder sb)
        {
            WriteString(sb, data);
        }
    }
}
