// Stand-in for IronSource's IronSourceAdUnits: the ad units an app asks for at init.
public static class IronSourceAdUnits
{
    public const string INTERSTITIAL = "interstitial";
    public const string REWARDED_VIDEO = "rewardedvideo";
}
