// Stand-in for IronSource's IronSourcePlacement: a rewarded placement and what it pays.
public class IronSourcePlacement
{
    readonly string placementName;
    readonly string rewardName;
    readonly int rewardAmount;

    internal IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    /// <summary>
    /// This stub lacks the SDK's getPlacementName; only ToString shows the name.
    /// </summary>
    public string getRewardName()
    {
        return rewardName;
    }

    public int getRewardAmount()
    {
        return rewardAmount;
    }

    public override string ToString()
    {
        return placementName + ": " + rewardAmount + " " + rewardName;
    }
}
