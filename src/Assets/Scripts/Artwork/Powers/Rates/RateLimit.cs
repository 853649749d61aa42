/*
 * Combines several count-per-interval limits into the earliest time an action may happen again,
 * given the times of earlier actions. Each item answers for its own limit, and the list returns
 * the latest of those answers, which is never before the current time.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class RateLimit {

    private List<RateLimitItem> limits;

    public RateLimit(JSONArray config)
    {
        this.limits = new List<RateLimitItem>();
        foreach (JSONObject limitItem in config)
        {
            this.limits.Add(new RateLimitItem(limitItem));
        }
    }

    public int NextAvailableTime (int currentTime, List<int> previousTimes) {
        int outputTime = currentTime;
        foreach (RateLimitItem item in this.limits)
        {
            // With no items, the current time is returned unchanged.
            int limitOutputTime = item.NextAvailableTime(currentTime, previousTimes);
            if(limitOutputTime > outputTime)
            {
                outputTime = limitOutputTime;
            }
        }
        return outputTime;
    }
}

public class RateLimitItem
{
    private int timeInterval;
    private int limit;

    public RateLimitItem(JSONObject config)
    {
        this.timeInterval = (int)config["TimeInterval"];
        this.limit = (int)config["Number"];
    }

    public int TimeInterval
    {
        get
        {
            return timeInterval;
        }
    }

    public int Limit
    {
        get
        {
            return limit;
        }
    }

    public int NextAvailableTime (int currentTime, List<int> previousTimes)
    {
        int numPreviousInterval = 0;
        int intervalStartTime = currentTime - this.timeInterval;
        // Sorts the caller's own list in place, in ascending order, so the index used below picks
        // the limit-th most recent time.
        previousTimes.Sort();
        foreach (int time in previousTimes)
        {
            if(intervalStartTime < time)
            {
                ++numPreviousInterval;
            }
        }
        // Only times strictly after the window start are counted. Example: with interval 60, limit
        // 2, current time 100 and times 50, 70 and 90, all three are after 40, so the result is
        // times[1] + 60 = 130, the moment 70 leaves the window.
        if (numPreviousInterval < this.limit)
        {
            return currentTime;
        }
        else
        {
            return previousTimes[previousTimes.Count - this.limit] + this.timeInterval;
        }
    }
}
