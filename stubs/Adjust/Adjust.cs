// Stand-in for Adjust's com.adjust.sdk.Adjust (install attribution), a plain recorder: the started configuration
// (Config, the stand-in's own member). There is no attribution server, so no attribution is ever reported.
namespace com.adjust.sdk
{
    public static class Adjust
    {
        public static AdjustConfig Config { get; private set; }

        /// <summary>
        /// Only stores the config; the real SDK also begins tracking.
        /// </summary>
        public static void start(AdjustConfig config)
        {
            Config = config;
        }
    }
}
