// Stand-in for Firebase's Firebase.Database.ChildChangedEventArgs: the child that was added, changed or removed.
using System;

namespace Firebase.Database
{
    public sealed class ChildChangedEventArgs : EventArgs
    {
        internal ChildChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; private set; }
    }
}
