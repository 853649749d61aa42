// Stand-in for Firebase's FirebaseApp: the default app, which the callers only hand to FirebaseEditorExtensions.
// Also the stand-in's own part: Later (what Firebase reports asynchronously runs on the engine stand-in's loop,
// between frames), ClockAhead (how far the backend's clock runs ahead of this machine's: none, unless a test's own
// call lets time pass; the game takes the server's time at each start) and EndRun (called by
// UnityStandIn.Engine.Clear at the end of a run: the database applies its OnDisconnect writes, the default instances
// and listeners go, so the next start reads the saved files afresh, and the clock is this machine's again).
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityStandIn;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        FirebaseApp()
        {
        }

        public static TimeSpan ClockAhead { get; set; }

        internal static void Later(Action action)
        {
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, Engine.Scheduler);
        }

        internal static void EndRun()
        {
            Database.FirebaseDatabase.EndRun();
            ClockAhead = TimeSpan.Zero;
            Auth.FirebaseAuth.EndRun();
            Messaging.FirebaseMessaging.EndRun();
        }
    }
}
