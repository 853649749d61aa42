// Stand-in for Adjust's com.adjust.sdk.AdjustConfig: the app token, environment and settings Adjust starts with.
using System;

namespace com.adjust.sdk
{
    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            AppToken = appToken;
            Environment = environment;
        }

        public string AppToken { get; private set; }
        public AdjustEnvironment Environment { get; private set; }
        public AdjustLogLevel LogLevel { get; private set; }
        public Action<AdjustAttribution> AttributionChanged { get; private set; }
        public double DelayStart { get; private set; }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
            LogLevel = logLevel;
        }

        /// <summary>
        /// The sceneName argument is ignored in this stub, unlike the Adjust SDK, which keeps it to
        /// route attribution callbacks.
        /// </summary>
        public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChanged, string sceneName)
        {
            AttributionChanged = attributionChanged;
        }

        public void setDelayStart(double seconds)
        {
            DelayStart = seconds;
        }
    }
}
