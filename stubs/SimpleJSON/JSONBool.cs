// Stand-in for the SimpleJSON library: a JSON true/false value.
using System.Text;

namespace SimpleJSON
{
    internal class JSONBool : JSONNode
    {
        private bool data;

        internal JSONBool(bool aData)
        {
            data = aData;
        }

        public override bool IsBoolean { get { return true; } }

        /// <summary>
        /// Lowercase here; the library's Value gives bool.ToString(), "True" or "False".
        /// </summary>
        public override string Value { get { return data ? "true" : "false"; } }

        public override bool AsBool { get { return data; } }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append(Value);
        }
    }
}
