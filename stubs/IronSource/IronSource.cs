// Stand-in for IronSource's IronSource (ads), plain: no ad network. After init the rewarded video is available; a
// loaded interstitial is ready; showing an ad raises its events at once, in order (IronSourceEvents: opened,
// (show succeeded | rewarded), closed), or a show failure when there is nothing to show. The rewarded placement pays
// PlacementRewardName x PlacementRewardAmount (the ad network's placement setting; the stand-in's own members).
using System.Linq;

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    public static string PlacementRewardName = "HardCurrency";
    public static int PlacementRewardAmount = 1;

    bool initialized;
    bool rewardedVideo;
    bool interstitialReady;

    IronSource()
    {
    }

    public void init(string appKey, params string[] adUnits)
    {
        initialized = true;
        rewardedVideo = adUnits.Contains(IronSourceAdUnits.REWARDED_VIDEO);
        if (rewardedVideo) IronSourceEvents.RewardedVideoAvailabilityChanged(true);
    }

    /// <summary>
    /// Empty here; the real SDK checks its integration and logs the result.
    /// </summary>
    public void validateIntegration()
    {
    }

    public void loadInterstitial()
    {
        if (!initialized)
        {
            IronSourceEvents.InterstitialAdLoadFailed(new IronSourceError(508, "Init failure"));
            return;
        }
        interstitialReady = true;
        IronSourceEvents.InterstitialAdReady();
    }

    public void showInterstitial()
    {
        if (!interstitialReady)
        {
            IronSourceEvents.InterstitialAdShowFailed(new IronSourceError(509, "No ads to show"));
            return;
        }
        interstitialReady = false;
        IronSourceEvents.InterstitialAdOpened();
        IronSourceEvents.InterstitialAdShowSucceeded();
        IronSourceEvents.InterstitialAdClosed();
    }

    public void showRewardedVideo(string placementName)
    {
        if (!rewardedVideo)
        {
            IronSourceEvents.RewardedVideoAdShowFailed(new IronSourceError(509, "No ads to show"));
            return;
        }
        IronSourceEvents.RewardedVideoAdOpened();
        IronSourceEvents.RewardedVideoAdRewarded(new IronSourcePlacement(placementName, PlacementRewardName, PlacementRewardAmount));
        IronSourceEvents.RewardedVideoAdClosed();
    }

    /// <summary>
    /// Ignored here, unlike the real SDK, which tracks the pause.
    /// </summary>
    public void onApplicationPause(bool paused)
    {
    }
}
