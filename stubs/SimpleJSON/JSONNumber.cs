// Stand-in for the SimpleJSON library: a JSON number; whole numbers keep full long precision (ms timestamps).
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    internal class JSONNumber : JSONNode
    {
        private long longData;
        private double data;
        private bool isLong;

        internal JSONNumber(long aData)
        {
            longData = aData;
            data = aData;
            isLong = true;
        }

        internal JSONNumber(double aData)
        {
            data = aData;
        }

        public override bool IsNumber { get { return true; } }

        public override string Value
        {
            get { return isLong ? longData.ToString(CultureInfo.InvariantCulture) : data.ToString("R", CultureInfo.InvariantCulture); }
        }

        public override double AsDouble { get { return data; } }

        /// <summary>
        /// 0 reads false here; the library's base AsBool makes any number with a non-empty Value, 0
        /// included, true.
        /// </summary>
        public override bool AsBool { get { return data != 0; } }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append(Value);
        }
    }
}
