/*
 * Shows the end-of-campaign popup with a completed or expired title and the matching config text,
 * and runs the caller's callback before closing on Okay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CampaignEndedPopup : MonoBehaviour
{
    [SerializeField] private Text title;
    [SerializeField] private Text info;
    
    private Action callback;
    
    public void Open(CampaignConfig config, CampaignProgress.CampaignState state, Action _callback) {
        callback = _callback;
        // Any state other than Completed is shown as expired.
        if (state == CampaignProgress.CampaignState.Completed) {
            title.text = "Story Campaign Completed!";
            info.text = config.campaignCompletedText;
        }
        else {
            title.text = "Story Campaign Expired!";
            info.text = config.campaignExpiredText;
        }
    }

    public void OnOkay() {
        // A null callback is skipped, and the popup still closes.
        callback?.Invoke();
        Close();
    }

    public void Close() {
        UIManager.Instance.Close(this);
    }
}
