// The Firebase stand-in's own part (not a Firebase API): one call to the game server stand-in: its data (in the
// database's form: numbers as long/double, ServerValue.Timestamp already the time in ms), the caller, and the
// database writes the call makes, all applied together when it succeeds.
using System.Collections.Generic;
using Firebase.Database;

namespace Firebase.Functions
{
    internal sealed class ServerRequest
    {
        readonly Dictionary<string, object> data;
        readonly List<KeyValuePair<string[], object>> writes = new List<KeyValuePair<string[], object>>();

        public ServerRequest(object data)
        {
            Now = JsonTree.Now;
            this.data = JsonTree.Normalize(data, Now) as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        public long Now { get; private set; }

        public string Caller
        {
            get { return (string)Field(Node("Defaults"), "UserId"); }
        }

        /// <summary>The database prefix of the game's server (the client's "ServerId").</summary>
        public string Prefix
        {
            get { return Text("ServerId"); }
        }

        public string Text(string key)
        {
            return Field(data, key) as string;
        }

        public Dictionary<string, object> Node(string key)
        {
            return Field(data, key) as Dictionary<string, object>;
        }

        public static object Field(Dictionary<string, object> node, string key)
        {
            return node != null && node.TryGetValue(key, out object value) ? value : null;
        }

        /// <summary>A copy of the data at a path of the database (null when absent).</summary>
        public object Read(params string[] path)
        {
            return JsonTree.Clone(FirebaseDatabase.DefaultInstance.Get(path));
        }

        public Dictionary<string, object> ReadNode(params string[] path)
        {
            return Read(path) as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        public string UserName(string userId)
        {
            return Read("users", userId, "userName") as string;
        }

        public string NewKey()
        {
            return FirebaseDatabase.DefaultInstance.NewKey();
        }

        public void Write(object value, params string[] path)
        {
            writes.Add(new KeyValuePair<string[], object>(path, value));
        }

        public void Commit()
        {
            if (writes.Count > 0) FirebaseDatabase.DefaultInstance.Write(writes);
        }
    }
}
