/*
 * Wraps the IronSource ads SDK as a lazily created singleton and starts Adjust attribution
 * reporting when it is created. Interstitial and rewarded video ads each have their own state
 * enum, and the SDK event handlers move those states forward. An interstitial goes through
 * LoadInterstitialAd, then AddPendingInterstitial to request one, then ShowInterstitialAd, whose
 * callback fires once when the ad closes or fails. Rewarded ads become showable when the SDK
 * reports availability. ShowRewardAd hands its callback to the closed and rewarded events, which
 * may arrive in either order, so the granted placement is held in videoReward until both have
 * happened.
 */
using UnityEngine;

public class AdsManager
{

    ///////////////Interstitial

    enum InterstitialAdState
    {
        RequestInFlight,
        Ready,
        PendingShow,
        Showing,
        Idle,
    }

    /// <summary>
    /// Set by AddPendingInterstitial and cleared when a show starts, so each request yields at most
    /// one interstitial.
    /// </summary>
    private bool wantsToShowInterstitial = false;
    /// <summary>
    /// Moves Idle to RequestInFlight (load requested), then Ready (loaded), PendingShow (show
    /// requested) and Showing (opened). It returns to Idle on close, load failure or show failure,
    /// and LoadInterstitialAd only acts from Idle.
    /// </summary>
    private InterstitialAdState interstitialState = InterstitialAdState.Idle;
    /// <summary>
    /// Held from ShowInterstitialAd until the close or show-failure event, invoked with true or
    /// false respectively, then cleared so it runs once.
    /// </summary>
    private System.Action<bool> postInterstitialCallback;

    //rewarded

    public enum RewardAdState
    {
        /// <summary>
        /// Available and Unavailable mirror the SDK's last availability report, while PendingShow
        /// and Showing cover a show in progress. Idle is only the starting value until the first
        /// report arrives.
        /// </summary>
        Available,
        Unavailable,
        PendingShow,
        Showing,
        Idle
    }

    private string rewardAdPlacementName = "rewardAd";
    private RewardAdState rewardAdState = RewardAdState.Idle;
    /// <summary>
    /// Stored by ShowRewardAd and invoked once by NotifyRewardVideoFinished with success, reward
    /// name and amount, then cleared.
    /// </summary>
    private System.Action<bool, string, long> postRewardedCallback;

    private static AdsManager instance = null;

    /// <summary>
    /// Event handlers are attached before IronSource.Agent.init. Integration validation runs next,
    /// and then Adjust starts in the Production environment for prod builds or Sandbox otherwise.
    /// </summary>
    private AdsManager()
    {
        UIManager.Instance.InstantiateIronSource();

        IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;
        IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;

        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;

        IronSource.Agent.init("IRONSOURCE_APP_KEY", IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.REWARDED_VIDEO);

        IronSource.Agent.validateIntegration();

        //ADJUST

        adjustConfig = new com.adjust.sdk.AdjustConfig(
            "ADJUST_APP_TOKEN",  // App Token
            GameManager.IsProdBuild()
             ? com.adjust.sdk.AdjustEnvironment.Production
             : com.adjust.sdk.AdjustEnvironment.Sandbox);

        adjustConfig.setLogLevel(com.adjust.sdk.AdjustLogLevel.Verbose);  // change to suppress to disable logs
        adjustConfig.setAttributionChangedDelegate(this.AttributionChanged, "Adjust");
        // Adjust delays its start by 3 seconds.
        adjustConfig.setDelayStart((double)3);

        // Start SDK.
        com.adjust.sdk.Adjust.start(adjustConfig);

    }
    public bool IsRewardAdAvailable {
        get {
            return rewardAdState == RewardAdState.Available;
        }
    }

    /// <summary>
    /// PendingShow counts as showing, so other ads are already blocked between requesting a show
    /// and the opened event.
    /// </summary>
    public bool IsShowingInterstitial {
        get {
            return this.interstitialState == InterstitialAdState.Showing || this.interstitialState == InterstitialAdState.PendingShow;
        }
    }

    public bool IsShowingReward {
        get {
            return this.rewardAdState == RewardAdState.Showing || this.rewardAdState == RewardAdState.PendingShow;
        }
    }

    public bool IsPlayingAd {
        get {
            return IsShowingReward || IsShowingInterstitial;
        }
    }

    public string RewardAdPlacementName {
        get {
            return this.rewardAdPlacementName;
        }
    }

    private void AttributionChanged(com.adjust.sdk.AdjustAttribution attribution)
    {
        AnalyticsManager.Instance.TrackAdAttribution(attribution);
    }

    private void InterstitialAdReadyEvent()
    {
        this.interstitialState = InterstitialAdState.Ready;
    }

    private void InterstitialAdLoadFailedEvent(IronSourceError error)
    {
        this.interstitialState = InterstitialAdState.Idle;
    }

    private void InterstitialAdShowSucceededEvent()
    {
    }

    private void InterstitialAdShowFailedEvent(IronSourceError error)
    {
        AnalyticsManager.Instance.TrackInterstitialAdFailed(GameManager.Instance.userData.User, error.getDescription());
        this.interstitialState = InterstitialAdState.Idle;

        if (this.postInterstitialCallback != null)
        {
            this.postInterstitialCallback(false);
            this.postInterstitialCallback = null;
        }
    }

    private void InterstitialAdClickedEvent()
    {
        AnalyticsManager.Instance.TrackInterstitialAdClicked(GameManager.Instance.userData.User);
    }

    private void InterstitialAdOpenedEvent()
    {
        this.interstitialState = InterstitialAdState.Showing;
        AnalyticsManager.Instance.TrackInterstitialAdWatched(GameManager.Instance.userData.User);
    }

    private void InterstitialAdClosedEvent()
    {
        this.interstitialState = InterstitialAdState.Idle;

        if (this.postInterstitialCallback != null)
        {
            this.postInterstitialCallback(true);
            this.postInterstitialCallback = null;
        }
    }

    //Rewarded

    private bool rewardAdAvailable = false;
    private com.adjust.sdk.AdjustConfig adjustConfig;

    /// <summary>
    /// Placement from the rewarded event; non-null means a reward has been granted but not yet
    /// delivered to the callback.
    /// </summary>
    IronSourcePlacement videoReward;

    /// <summary>
    /// The latest availability is always kept in rewardAdAvailable, but rewardAdState changes only
    /// when no rewarded ad is pending or showing. The close, failure and success paths use the
    /// stored flag to restore the state afterwards.
    /// </summary>
    private void RewardedVideoAvailabilityChangedEvent(bool available)
    {
        this.rewardAdAvailable = available;

        if (!IsShowingReward)
        {
            this.rewardAdState = available ? AdsManager.RewardAdState.Available : RewardAdState.Unavailable;
        }
    }

    private void RewardedVideoAdOpenedEvent()
    {
        this.rewardAdState = RewardAdState.Showing;

        AnalyticsManager.Instance.TrackRewardAdShown(GameManager.Instance.userData.User);
    }

    /// <summary>
    /// If the rewarded event came first, while the state was still Showing, the held placement is
    /// delivered here. If the close comes first, videoReward is still null and delivery waits for
    /// RewardedVideoAdRewardedEvent.
    /// </summary>
    private void RewardedVideoAdClosedEvent()
    {
        this.rewardAdState = this.rewardAdAvailable ? AdsManager.RewardAdState.Available : RewardAdState.Unavailable;

        if (videoReward != null)
        {
            OnSuccessfullyViewedRewardVideo();
        }
    }

    private void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        AnalyticsManager.Instance.TrackRewardAdFailed(GameManager.Instance.userData.User, error.getDescription());
        this.rewardAdState = this.rewardAdAvailable ? AdsManager.RewardAdState.Available : RewardAdState.Unavailable;

        NotifyRewardVideoFinished(false);
    }

    /// <summary>
    /// If this arrives while Showing, it only stores the placement and the close event delivers it.
    /// If the close already ran, the state is Available or Unavailable and the reward is delivered
    /// here at once.
    /// </summary>
    private void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        this.videoReward = placement;

        if (!IsShowingReward)
        {
            OnSuccessfullyViewedRewardVideo();
        }
    }

    /// <summary>
    /// videoReward is cleared only after NotifyRewardVideoFinished, because that method reads the
    /// reward name and amount from it.
    /// </summary>
    private void OnSuccessfullyViewedRewardVideo()
    {
        this.rewardAdState = this.rewardAdAvailable ? AdsManager.RewardAdState.Available : RewardAdState.Unavailable;

        NotifyRewardVideoFinished(true);
        this.videoReward = null;
    }

    /// <summary>
    /// Does nothing if no callback is waiting. On failure with no granted placement, the callback
    /// gets a null name and an amount of 0.
    /// </summary>
    private void NotifyRewardVideoFinished(bool success)
    {
        if (this.postRewardedCallback == null)
        {
            return;
        }

        string rewardName = videoReward != null ? videoReward.getRewardName() : null;
        long rewardAmount = videoReward != null ? (long)videoReward.getRewardAmount() : 0L;
        this.postRewardedCallback(success, rewardName, rewardAmount);
        this.postRewardedCallback = null;
    }

    /// <summary>
    /// Created on first access, so the constructor's SDK subscriptions and initialization run at
    /// that moment.
    /// </summary>
    public static AdsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AdsManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Ignored unless Idle, so a second request does not interrupt a load in flight, a loaded ad or
    /// a show in progress.
    /// </summary>
    public void LoadInterstitialAd()
    {
        if (this.interstitialState != InterstitialAdState.Idle) {
            return;
        }

        this.interstitialState = InterstitialAdState.RequestInFlight;
        IronSource.Agent.loadInterstitial();
    }

    /// <summary>
    /// When ShouldShowInterstitial is false, the callback gets false at once and no show is
    /// requested.
    /// </summary>
    public void ShowInterstitialAd(System.Action<bool> callback)
    {
        if (!ShouldShowInterstitial())
        {
            if (callback != null) callback(false);
            return;
        }

        this.wantsToShowInterstitial = false;
        this.postInterstitialCallback = callback;
        // Set before showInterstitial so IsPlayingAd is already true while waiting for the opened
        // event.
        this.interstitialState = InterstitialAdState.PendingShow;

        IronSource.Agent.showInterstitial();
    }

    /// <summary>
    /// Requires Available, which also rules out a rewarded show already pending or in progress.
    /// Otherwise the failure is tracked as "Unavailable" and the callback gets false, null and 0 at
    /// once.
    /// </summary>
    public void ShowRewardAd(System.Action<bool, string, long> callback)
    {
        if (this.rewardAdState != RewardAdState.Available)
        {
            AnalyticsManager.Instance.TrackRewardAdFailed(GameManager.Instance.userData.User, "Unavailable");
            if (callback != null) callback(false, null, 0);
            return;
        }

        AnalyticsManager.Instance.TrackRewardAdRequested(GameManager.Instance.userData.User);
        this.rewardAdState = RewardAdState.PendingShow;
        this.postRewardedCallback = callback;
        IronSource.Agent.showRewardedVideo(RewardAdPlacementName);
    }

    /// <summary>
    /// True when the user has not blocked ads.
    /// </summary>
    public bool ShouldShowAdIapOffer()
    {
        return !GameManager.Instance.userData.User.AreAdsBlocked;
    }

    /// <summary>
    /// Users with ads blocked never get an interstitial queued.
    /// </summary>
    public void AddPendingInterstitial()
    {
        if (GameManager.Instance.userData.User.AreAdsBlocked) return;
        this.wantsToShowInterstitial = true;
    }

    /// <summary>
    /// All three must hold: no ad playing, an interstitial requested, and one loaded.
    /// </summary>
    public bool ShouldShowInterstitial()
    {
        return !this.IsPlayingAd && this.wantsToShowInterstitial && this.interstitialState == InterstitialAdState.Ready;
    }

    /// <summary>
    /// IsPlayingAd also covers interstitials, so a rewarded ad is not reported ready while an
    /// interstitial is up.
    /// </summary>
    public bool IsRewardedVideoReady()
    {
        return !IsPlayingAd && this.rewardAdState == RewardAdState.Available;
    }

    /// <summary>
    /// Returns true while fewer than AdMoveThreshold turns have been played. After that it is true
    /// on every turn except each AdMoveInterval-th one past the threshold. Example with threshold
    /// 10 and interval 5: 7 turns gives true; 15 gives (15-10)%5 = 0, so false; 17 gives 2, so
    /// true. An interval of 0 makes the modulo throw DivideByZeroException.
    /// </summary>
    public bool AreLimited(User user)
    {
        if (user.Stats.TurnsPlayed < GameManager.Instance.designInformation.AdMoveThreshold)
        {
            return true;
        }

        int whenPastThreshold = user.Stats.TurnsPlayed - GameManager.Instance.designInformation.AdMoveThreshold;
        return whenPastThreshold % GameManager.Instance.designInformation.AdMoveInterval != 0;
    }
}
