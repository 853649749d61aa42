// Stand-in for Firebase's Firebase.Analytics.FirebaseAnalytics: an event goes to the log.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            // Only logs; nothing reaches Firebase Analytics.
            Debug.Log("FirebaseAnalytics.LogEvent: " + name);
        }
    }
}
