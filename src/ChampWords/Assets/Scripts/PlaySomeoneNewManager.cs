using UnityEngine;

/// <summary>
/// Logic to determine whether to fade people and when.
/// 
/// Not elegant (because this is a stopgap measure waiting for a server solution), but should provide the desired client fade behavior.
/// </summary>
public class PlaySomeoneNewManager
{
    // Number of days someone needs to be inactive to start fading.
    public static int DaysInactiveUntilFadeout()
    {
        return 7;
    }

    // Convert logic from days to milliseconds for actual comparison.
    public static float MS_PER_DAY()
    {
        // 1000 * 60 * 60 * 24 = 86,400,000 milliseconds in a day.
        return 1000f * 60f * 60f * 24;
    }

    // Function to get random number between the min and max.
    // This does NOT need to be repeatable (unlike everything else we do here), which is why we use UnityEngine random.
    public static float GetRandomValueForRead()
    {
        return Random.Range(GetMinimumValue(), GetMaximumValue());
    }

    // Random number within the last day, when we want to write that it's okay for them to get a new match now.
    // (This duplicated function is messy, but another client may write to matchmake at any time between these calls, so we want to get the max value once).
    public static float GetRandomValueForWrite()
    {
        float maxValue = GetMaximumValue();
        // The max is read once so both bounds share one clock value; with max 20000.5 the result
        // falls in 19999.5 to 20000.5, inside the active window.
        return Random.Range(maxValue - 1, maxValue);
    }

    public static bool NeedNewValue(float currentValue)
    {
        // The value is valid only within the last 7 days; with max 20000 that is 19993 to 20000,
        // so older or future values get replaced.
        return currentValue < GetMinimumValue() || currentValue > GetMaximumValue();
    }

    // Maximum - 0 - means matchmaking is active.
    // (Activates when you have reviewed that day and need new value for matchmaking).
    private static float GetMaximumValue()
    {
        // Milliseconds divided by milliseconds per day gives a day count with a fractional part.
        return (float)Epoch.CurrentMillsecond() / (float)MS_PER_DAY();
    }

    // Minimum - the day that matchmaking is no longer active.
    // (Matchmaking goes away when you have been inactive for ~ a week).
    private static float GetMinimumValue()
    {
        float maxValue = GetMaximumValue();
        return maxValue - (float)DaysInactiveUntilFadeout();
    }
}
