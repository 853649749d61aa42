// Stand-in for DeltaDNA's Logger: the SDK's logging levels.
namespace DeltaDNA
{
    public static class Logger
    {
        public enum Level
        {
            WARNING,
        }
    }
}
