using UnityEngine;

// The "please wait" popup. A spinner that stays up too long is reported, with where it was opened from, and
// reported again when it finally closes.
public class SpinnerPopup : MonoBehaviour
{
    public const float LongSpinnerDuration = 10f;

    private float openedAt;
    private string openedFrom;
    private bool reportedLong;

    public void Init()
    {
        // This is real time, so a spinner open while timeScale is 0 still counts toward the 10 s.
        openedAt = Time.realtimeSinceStartup;
        openedFrom = StackTraceUtility.ExtractStackTrace();
        reportedLong = false;
    }

    void Update()
    {
        // reportedLong limits the report to once per Init.
        if (!reportedLong && Time.realtimeSinceStartup - openedAt > LongSpinnerDuration)
        {
            reportedLong = true;
            AnalyticsManager.Instance.TrackLongSpinner(openedFrom);
        }
    }

    void OnDestroy()
    {
        // The closing report goes out only for spinners already reported long, with their total
        // open time.
        if (reportedLong)
        {
            AnalyticsManager.Instance.TrackLongSpinnerClosed(openedFrom, Time.realtimeSinceStartup - openedAt);
        }
    }
}
