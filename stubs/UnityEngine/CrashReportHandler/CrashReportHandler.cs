// Stand-in for Unity's UnityEngine.CrashReportHandler.CrashReportHandler: the metadata sent with crash reports,
// kept in memory (no crash reporting service here).
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();

        public static void SetUserMetadata(string key, string value)
        {
            if (value == null) metadata.Remove(key);
            else metadata[key] = value;
        }
    }
}
