// Stand-in for Firebase's Firebase.Database.FirebaseDatabase: the Realtime Database, kept in memory as one JSON tree
// (see JsonTree) and saved to firebase-database.json under Application.persistentDataPath after every write, so a
// second start finds the same data. With no such file it starts from Firebase/database.json beside the program
// (stubs/Firebase/database.json). A listener gets the current data once, on the loop after it subscribes, and then
// inside every write that changes what it watches. OnDisconnect writes are applied at GoOffline and at the end of
// the run (the client's connection closes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        static FirebaseDatabase instance;

        readonly Dictionary<string, object> root;
        readonly List<DatabaseListener> listeners = new List<DatabaseListener>();
        readonly Dictionary<string, KeyValuePair<string[], object>> onDisconnect = new Dictionary<string, KeyValuePair<string[], object>>();
        static long keyCounter;

        public static FirebaseDatabase DefaultInstance
        {
            get { return instance ?? (instance = new FirebaseDatabase()); }
        }

        FirebaseDatabase()
        {
            string file = File.Exists(FilePath) ? FilePath : Path.Combine(AppContext.BaseDirectory, "Firebase", "database.json");
            root = JsonTree.Normalize(JsonTree.Parse(File.ReadAllText(file)), JsonTree.Now) as Dictionary<string, object>
                ?? new Dictionary<string, object>();
        }

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "firebase-database.json"); }
        }

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(this, new string[0]); }
        }

        public void GoOffline()
        {
            if (onDisconnect.Count == 0) return;
            Write(onDisconnect.Values.ToList());
            onDisconnect.Clear();
        }

        public void GoOnline()
        {
        }

        internal static void EndRun()
        {
            if (instance == null) return;
            long now = JsonTree.Now;
            foreach (KeyValuePair<string[], object> write in instance.onDisconnect.Values)
                instance.SetAt(write.Key, JsonTree.Normalize(write.Value, now));
            if (instance.onDisconnect.Count > 0) instance.Save();
            instance = null;
        }

        internal void SetOnDisconnect(string[] path, object value)
        {
            onDisconnect[string.Join("/", path)] = new KeyValuePair<string[], object>(path, value);
        }

        /// <summary>A new child key, ordered by time as Firebase's push keys are.</summary>
        internal string NewKey()
        {
            return "-" + JsonTree.Now.ToString("x11") + (++keyCounter).ToString("x5");
        }

        /// <summary>The node at a path (the tree's own object: callers copy what they hand on), null when absent.</summary>
        internal object Get(string[] path)
        {
            object node = root;
            foreach (string key in path)
            {
                if (!(node is Dictionary<string, object> dict) || !dict.TryGetValue(key, out node)) return null;
            }
            return node;
        }

        /// <summary>Replaces the value at each path (null deletes), saves, then raises the listeners it concerns.</summary>
        internal void Write(IList<KeyValuePair<string[], object>> writes)
        {
            long now = JsonTree.Now;
            List<DatabaseListener> watching = listeners.Where(l => l.Active && writes.Any(w => Related(l.Path, w.Key))).ToList();
            List<Dictionary<string, string>> before = watching.Select(l => l.Watched(this)).ToList();
            foreach (KeyValuePair<string[], object> write in writes) SetAt(write.Key, JsonTree.Normalize(write.Value, now));
            Save();
            var calls = new List<Action>();
            for (int i = 0; i < watching.Count; i++) calls.AddRange(watching[i].Changes(before[i], this));
            foreach (Action call in calls) call();
        }

        static bool Related(string[] a, string[] b)
        {
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        void SetAt(string[] path, object value)
        {
            if (path.Length == 0)
            {
                root.Clear();
                if (value is Dictionary<string, object> all)
                    foreach (KeyValuePair<string, object> kvp in all) root[kvp.Key] = kvp.Value;
                return;
            }
            var parents = new List<Dictionary<string, object>> { root };
            for (int i = 0; i < path.Length - 1; i++)
            {
                Dictionary<string, object> node = parents[i];
                if (!(node.TryGetValue(path[i], out object child) && child is Dictionary<string, object> next))
                {
                    if (value == null) return;
                    next = new Dictionary<string, object>();
                    node[path[i]] = next;
                }
                parents.Add(next);
            }
            if (value == null) parents[path.Length - 1].Remove(path[path.Length - 1]);
            else parents[path.Length - 1][path[path.Length - 1]] = value;
            for (int i = path.Length - 1; i > 0 && parents[i].Count == 0; i--) parents[i - 1].Remove(path[i - 1]);
        }

        void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonTree.Write(root));
        }

        internal void AddListener(DatabaseListener listener)
        {
            listeners.Add(listener);
            FirebaseApp.Later(() =>
            {
                if (!listeners.Contains(listener) || listener.Active) return;
                listener.Active = true;
                foreach (Action call in listener.Initial(this)) call();
            });
        }

        internal void RemoveListener(string[] path, DatabaseListener.Kind kind, Delegate handler)
        {
            int i = listeners.FindLastIndex(l => l.Watches == kind && Equals(l.Handler, handler) && l.Path.SequenceEqual(path));
            if (i >= 0) listeners.RemoveAt(i);
        }
    }
}
