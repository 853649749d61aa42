// Stand-in for DeltaDNA's Params: an event's parameters by name.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Params
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void Add(string key, object value)
        {
            values[key] = value;
        }

        public Dictionary<string, object> AsDictionary()
        {
            return new Dictionary<string, object>(values);
        }
    }
}
