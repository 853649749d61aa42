// Stand-in for Unity's UnityEngine.StackTraceUtility: the current stack trace as text.
namespace UnityEngine
{
    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return System.Environment.StackTrace; }
    }
}
