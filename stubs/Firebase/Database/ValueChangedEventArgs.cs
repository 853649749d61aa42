// Stand-in for Firebase's Firebase.Database.ValueChangedEventArgs: the data at the watched path (the stand-in
// database reports no errors).
using System;

namespace Firebase.Database
{
    public sealed class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; private set; }
        /// <summary>
        /// Always null; Firebase sets it when a listener is cancelled.
        /// </summary>
        public DatabaseError DatabaseError { get; private set; }
    }
}
