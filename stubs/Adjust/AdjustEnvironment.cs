// Stand-in for Adjust's com.adjust.sdk.AdjustEnvironment.
namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production,
    }
}
