// Stand-in for Firebase's Firebase.Database.DatabaseReference: a path in the stand-in database (FirebaseDatabase):
// child paths ("a/b"; "" is the same node), writes (SetValueAsync, multi-path UpdateChildrenAsync; null deletes,
// ServerValue.Timestamp becomes the time in ms), OnDisconnect, transactions and the data events. Every task is
// already complete when returned; the events are raised as FirebaseDatabase says, on the caller's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public sealed class DatabaseReference : Query
    {
        internal DatabaseReference(FirebaseDatabase database, string[] path) : base(database, path)
        {
        }

        static string[] Split(string childPath)
        {
            return childPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public DatabaseReference Child(string childPath)
        {
            return new DatabaseReference(database, path.Concat(Split(childPath)).ToArray());
        }

        public Task SetValueAsync(object value)
        {
            database.Write(new[] { new KeyValuePair<string[], object>(path, value) });
            return Task.CompletedTask;
        }

        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            database.Write(update.Select(kvp => new KeyValuePair<string[], object>(path.Concat(Split(kvp.Key)).ToArray(), kvp.Value)).ToList());
            return Task.CompletedTask;
        }

        public OnDisconnect OnDisconnect()
        {
            return new OnDisconnect(database, path);
        }

        /// <summary>Runs the transaction on the current data; the only result callers make is Abort, which writes nothing.</summary>
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            transaction(new MutableData(JsonTree.ToValue(database.Get(path))));
            return Task.FromResult(new DataSnapshot(Key, JsonTree.Clone(database.Get(path))));
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { database.AddListener(new DatabaseListener(path, DatabaseListener.Kind.Value, value)); }
            remove { database.RemoveListener(path, DatabaseListener.Kind.Value, value); }
        }

        public event EventHandler<ChildChangedEventArgs> ChildAdded
        {
            add { database.AddListener(new DatabaseListener(path, DatabaseListener.Kind.ChildAdded, value)); }
            remove { database.RemoveListener(path, DatabaseListener.Kind.ChildAdded, value); }
        }

        public event EventHandler<ChildChangedEventArgs> ChildChanged
        {
            add { database.AddListener(new DatabaseListener(path, DatabaseListener.Kind.ChildChanged, value)); }
            remove { database.RemoveListener(path, DatabaseListener.Kind.ChildChanged, value); }
        }

        public event EventHandler<ChildChangedEventArgs> ChildRemoved
        {
            add { database.AddListener(new DatabaseListener(path, DatabaseListener.Kind.ChildRemoved, value)); }
            remove { database.RemoveListener(path, DatabaseListener.Kind.ChildRemoved, value); }
        }
    }
}
