// Stand-in for Firebase's FirebaseApp: the default app, which the callers only hand to FirebaseEditorExtensions.
// Also the stand-in's own part: Later (what Firebase reports asynchronously runs on the engine stand-in's loop,
// between frames) and EndRun (called by UnityStandIn.Engine.Clear at the end of a run: the database applies its
// OnDisconnect writes, and the default instances and listeners go, so the next start reads the saved files afresh).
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

        internal static void Later(Action action)
        {
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, Engine.Scheduler);
        }

        internal static void EndRun()
        {
            Database.FirebaseDatabase.EndRun();
            Auth.FirebaseAuth.EndRun();
            Messaging.FirebaseMessaging.EndRun();
        }
    }
}
