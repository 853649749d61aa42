// Stand-in for Adjust's com.adjust.sdk.AdjustLogLevel.
namespace com.adjust.sdk
{
    public enum AdjustLogLevel
    {
        Verbose,
    }
}
