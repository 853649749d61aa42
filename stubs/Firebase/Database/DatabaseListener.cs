// The Firebase stand-in's own part (not a Firebase API): one subscription to a DatabaseReference's ValueChanged,
// ChildAdded, ChildChanged or ChildRemoved event, and the calls that the data at its path, or a change of it, makes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Firebase.Database
{
    internal sealed class DatabaseListener
    {
        public enum Kind
        {
            Value,
            ChildAdded,
            ChildChanged,
            ChildRemoved,
        }

        public readonly string[] Path;
        public readonly Kind Watches;
        public readonly Delegate Handler;
        public bool Active;

        public DatabaseListener(string[] path, Kind watches, Delegate handler)
        {
            Path = path;
            Watches = watches;
            Handler = handler;
        }

        string Key
        {
            get { return Path.Length == 0 ? null : Path[Path.Length - 1]; }
        }

        /// <summary>What the listener watches, as JSON: the node itself (key ""), or each child by its key.</summary>
        public Dictionary<string, string> Watched(FirebaseDatabase database)
        {
            object node = database.Get(Path);
            var state = new Dictionary<string, string>();
            if (Watches == Kind.Value)
                state[""] = node == null ? null : JsonTree.Write(node);
            else if (node is Dictionary<string, object> children)
                foreach (KeyValuePair<string, object> child in children) state[child.Key] = JsonTree.Write(child.Value);
            return state;
        }

        /// <summary>The calls on subscribing: the node's value, or ChildAdded for each child.</summary>
        public List<Action> Initial(FirebaseDatabase database)
        {
            var calls = new List<Action>();
            object node = database.Get(Path);
            if (Watches == Kind.Value)
                calls.Add(Call(database, new DataSnapshot(Key, JsonTree.Clone(node))));
            else if (Watches == Kind.ChildAdded && node is Dictionary<string, object> children)
                foreach (string key in JsonTree.SortedKeys(children))
                    calls.Add(Call(database, new DataSnapshot(key, JsonTree.Clone(children[key]))));
            return calls;
        }

        /// <summary>The calls that the change from `before` (see Watched) to the data now makes.</summary>
        public List<Action> Changes(Dictionary<string, string> before, FirebaseDatabase database)
        {
            Dictionary<string, string> after = Watched(database);
            var calls = new List<Action>();
            object node = database.Get(Path);
            switch (Watches)
            {
                case Kind.Value:
                    if (before[""] != after[""]) calls.Add(Call(database, new DataSnapshot(Key, JsonTree.Clone(node))));
                    break;
                case Kind.ChildAdded:
                    foreach (string key in Ordered(after.Keys.Where(k => !before.ContainsKey(k))))
                        calls.Add(Call(database, new DataSnapshot(key, JsonTree.Clone(((Dictionary<string, object>)node)[key]))));
                    break;
                case Kind.ChildChanged:
                    foreach (string key in Ordered(after.Keys.Where(k => before.ContainsKey(k) && before[k] != after[k])))
                        calls.Add(Call(database, new DataSnapshot(key, JsonTree.Clone(((Dictionary<string, object>)node)[key]))));
                    break;
                case Kind.ChildRemoved:
                    foreach (string key in Ordered(before.Keys.Where(k => !after.ContainsKey(k))))
                        calls.Add(Call(database, new DataSnapshot(key, JsonTree.Normalize(JsonTree.Parse(before[key]), 0))));
                    break;
            }
            return calls;
        }

        static List<string> Ordered(IEnumerable<string> keys)
        {
            List<string> list = keys.ToList();
            list.Sort(JsonTree.CompareKeys);
            return list;
        }

        Action Call(FirebaseDatabase database, DataSnapshot snapshot)
        {
            var sender = new DatabaseReference(database, Path);
            return () =>
            {
                try
                {
                    if (Watches == Kind.Value)
                        ((EventHandler<ValueChangedEventArgs>)Handler)(sender, new ValueChangedEventArgs(snapshot));
                    else
                        ((EventHandler<ChildChangedEventArgs>)Handler)(sender, new ChildChangedEventArgs(snapshot));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };
        }
    }
}
