/*
 * Records when each loading step happens and reports the timings to analytics once, when loading
 * completes. RecordLoadingStep appends a step with the current real time since startup to a static
 * list. LoadingIsComplete sets a flag that blocks any further recording or reporting. It then
 * drops suppressed and repeated steps and sends each remaining step's timestamp and its gap from
 * the previous reported step. Last, it sends the overall load time with the active page name.
 */
using System;
using System.Collections.Generic;

public class LoadingTimeManager
{
    private static List<Tuple<LoadingStep, float>> loadingStepTimes = new List<Tuple<LoadingStep, float>>();
    static bool trackingIsSent = false;

    public static void RecordLoadingStep(LoadingStep step)
    {
        if (trackingIsSent)
        {
            return;
        }
        
        loadingStepTimes.Add(new Tuple<LoadingStep, float>(step, UnityEngine.Time.realtimeSinceStartup));
    }

    public static void LoadingIsComplete()
    {
        if (trackingIsSent)
        {
            return;
        }

        // The flag is set before anything is sent, so a second call returns early even if the
        // analytics calls below throw.
        trackingIsSent = true;
        HashSet<string> steps = GameManager.Instance.designInformation.SuppressedLoadingSteps;
        HashSet<string> seenSteps = new HashSet<string>();
        float lastTime = 0;
        User user = GameManager.Instance.userData.User;
        foreach (Tuple<LoadingStep, float> time in loadingStepTimes)
        {
            var step = time.Item1.ToString();
            var totalDuration = time.Item2;
            // The gap is measured from the last reported step, because skipped steps never move
            // lastTime. For example, times 1.0, 2.5 (suppressed) and 4.0 give the third step a
            // duration of 3.0.
            var stepDuration = totalDuration - lastTime;
            
            if (steps.Contains(step))
            {
                continue;
            }
            
            if (seenSteps.Contains(step))
            {
                continue;
            }
            
            seenSteps.Add(step);
            lastTime = totalDuration;
            AnalyticsManager.Instance.TrackLoadingStepTime(user, step, totalDuration, stepDuration);
        }
        
        var sceneName = UIManager.Instance.ActivePageType.ToString();
        AnalyticsManager.Instance.TrackLoadingTime(user, UnityEngine.Time.realtimeSinceStartup, sceneName);
    }
}
