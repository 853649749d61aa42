using System.Collections.Generic;
using UnityEngine;

// The app's target frame rate: the highest rate any running animation or touch asks for (by key), else the low
// default that saves battery.
public class FrameRateManager
{
    public const int DefaultFrameRate = 30;

    private Dictionary<string, int> requests = new Dictionary<string, int>();

    public void RequestFrameRate(string key, int frameRate)
    {
        requests[key] = frameRate;
        ApplyFrameRate();
    }

    public void RemoveFrameRateRequest(string key)
    {
        requests.Remove(key);
        ApplyFrameRate();
    }

    public void OnUpdate()
    {
        ApplyFrameRate();
    }

    private void ApplyFrameRate()
    {
        int frameRate = DefaultFrameRate;
        foreach (var kvp in requests)
        {
            frameRate = Mathf.Max(frameRate, kvp.Value);
        }
        Application.targetFrameRate = frameRate;
    }
}
