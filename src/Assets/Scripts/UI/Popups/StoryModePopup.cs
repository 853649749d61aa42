/*
 * Popup offering a new story-mode match: accepting or cancelling records the choice in analytics
 * and closes it, and accepting then shows the coming-soon popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryModePopup : MonoBehaviour
{
    public void AcceptNewMatch()
    {
        AnalyticsManager.Instance.TrackStoryModeAccept(GameManager.Instance.userData.User);
        Close();
        UIManager.Instance.ShowPopup(MenuPopups.StoryModeComingSoonPopup);
    }

    public void OnCancel()
    {
        AnalyticsManager.Instance.TrackStoryModeReject(GameManager.Instance.userData.User);
        Close();
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }
}
