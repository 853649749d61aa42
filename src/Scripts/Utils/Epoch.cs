/*
 * Keeps a seconds-based Unix clock aligned with the server. GotServerTime records the server's
 * millisecond time and stores its difference from the device clock, and Current adds that offset
 * to device time. Until GotServerTime is called, the offset is zero and Current equals device
 * time. GetTimeString formats millisecond timestamps relative to that adjusted time.
 */
using System;
using System.Globalization;

public static class Epoch
{
    public static long ServerTimeAtLaunch { get; private set; }

    private static int offsetInSeconds = 0;

    public static int Current()
    {
        return (CurrentClientTime() + offsetInSeconds);
    }

    /// <summary>
    /// Whole seconds scaled up, so the last three digits are always zero.
    /// </summary>
    public static long CurrentMillsecond()
    {
        long now = Current();
        now *= 1000;
        return now;
    }

    public static int CurrentClientTime()
    {
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // The cast truncates fractional seconds.
        return (int)(DateTime.UtcNow - epoch).TotalSeconds;
    }

    public static long ClientTimeCurrentMillsecond()
    {
        long now = CurrentClientTime();
        now *= 1000;
        return now;
    }

    /// <summary>
    /// timestamp is in milliseconds. Both dates are compared in local time: the same day shows only
    /// the time, another day in the same year adds month and day, and a different year adds the
    /// year too.
    /// </summary>
    public static string GetTimeString(long timestamp)
    {
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        DateTime nowInEpoch = new DateTime(
            epoch.Ticks + (Current() * 1000L * TimeSpan.TicksPerMillisecond)
            ).ToLocalTime();
        DateTime messageDate = new DateTime(
            epoch.Ticks + (timestamp * TimeSpan.TicksPerMillisecond)
            ).ToLocalTime();

        if(nowInEpoch.Year != messageDate.Year)
        {
            return messageDate.ToString("h:mm:ss tt, MMM d, yyyy", CultureInfo.CreateSpecificCulture("en-US"));
        }
        else if (nowInEpoch.DayOfYear != messageDate.DayOfYear)
        {
            return messageDate.ToString("h:mm:ss tt, MMM d", CultureInfo.CreateSpecificCulture("en-US"));
        }
        else
        {
            return messageDate.ToString("h:mm:ss tt", CultureInfo.CreateSpecificCulture("en-US"));
        }
    }

    public static void GotServerTime(string serverTime)
    {
        ServerTimeAtLaunch = Int64.Parse(serverTime);
        // The server value is in milliseconds, and integer division drops the fractional second
        // before device seconds are subtracted. For example, server 1000500 ms and device 990 s
        // give an offset of 10.
        offsetInSeconds = (int)(ServerTimeAtLaunch / 1000 - CurrentClientTime());
    }

}
