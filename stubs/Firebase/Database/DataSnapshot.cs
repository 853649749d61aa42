// Stand-in for Firebase's Firebase.Database.DataSnapshot: a copy of the data at a path when it was read: its key,
// Value (Dictionary<string, object>, List<object>, long, double, bool or string; null when absent) and raw JSON
// (null when absent).
namespace Firebase.Database
{
    public sealed class DataSnapshot
    {
        readonly object node;

        internal DataSnapshot(string key, object node)
        {
            Key = key;
            this.node = node;
        }

        public string Key { get; private set; }

        public object Value
        {
            get { return JsonTree.ToValue(node); }
        }

        public string GetRawJsonValue()
        {
            return node == null ? null : JsonTree.Write(node);
        }
    }
}
