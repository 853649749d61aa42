// Stand-in for Unity's UnityEngine.Debug: the log goes to the console (through UnityStandIn.Engine.Log).
using System;
using UnityStandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Engine.Log("Log", message); }
        public static void LogWarning(object message) { Engine.Log("Warning", message); }
        public static void LogError(object message) { Engine.Log("Error", message); }
        public static void LogException(Exception exception) { Engine.Log("Exception", exception); }
    }
}
