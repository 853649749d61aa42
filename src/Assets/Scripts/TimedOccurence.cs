/*
 * Counts occurrences inside a time window that opens at the first counted occurrence. Once the
 * window has passed, the next increment opens a new window with a count of 1. The window length is
 * not saved, so the caller supplies it again on load.
 */
using UnityEngine;

public class TimedOccurences
{
    private int occurenceWindow;

    public TimedOccurences(int window)
    {
        occurences = 0;
        startTimestamp = Epoch.Current();
        occurenceWindow = window;
    }
    
    public TimedOccurences(SimpleJSON.JSONObject obj, int window)
    {
        occurences = obj["occurences"];
        startTimestamp = (long)obj["timestamp"].AsDouble;
        occurenceWindow = window;
    }

    public long startTimestamp { get; private set; }
    public int occurences { get; private set; }

    /// <summary>
    /// For example, with window 3600 and start 1000, an increment at 4000 raises the count, and one
    /// at 4600 resets start to 4600 and the count to 1.
    /// </summary>
    public void IncrementOccurences()
    {
        long now = Epoch.Current();
        if (now - startTimestamp < occurenceWindow)
        {
            occurences++;
        }
        else
        {
            startTimestamp = now;
            occurences = 1;
        }
    }

    public SimpleJSON.JSONObject AsJSONObject
    {
        get
        {
            SimpleJSON.JSONObject obj = new SimpleJSON.JSONObject();
            // The timestamp is written as a string, and the loading constructor reads it back with
            // AsDouble and casts it to long.
            obj["timestamp"] = startTimestamp.ToString();
            obj["occurences"] = occurences;
            return obj;
        }
    }
}
