// Stand-in for Adjust's com.adjust.sdk.AdjustAttribution: where an install came from.
namespace com.adjust.sdk
{
    public class AdjustAttribution
    {
        public string network { get; set; }
        public string campaign { get; set; }
        public string adgroup { get; set; }
        public string creative { get; set; }
        public string trackerName { get; set; }
        public string trackerToken { get; set; }
    }
}
