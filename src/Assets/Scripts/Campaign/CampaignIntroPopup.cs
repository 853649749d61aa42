/*
 * Presents a campaign's name, description, duration and intro image, and lets the player start or
 * decline it. Playing marks the first-time intro complete, records acceptance, starts the campaign
 * on the user's progress, saves the user, opens the campaign page and closes. Declining only
 * records the rejection and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignIntroPopup : MonoBehaviour
{
    [SerializeField] private Text campaignName;
    [SerializeField] private Text campaignDescription;
    [SerializeField] private Text campaignDuration;
    [SerializeField] private Image campaignImage;
    [SerializeField] private GameObject closeButton;

    private CampaignConfig campaign;
    
    public void Show(CampaignConfig config) {
        campaign = config;
        campaignName.text = campaign.campaignName;
        campaignDescription.text = campaign.campaignDescription;
        campaignDuration.text = UIObjectivesItem.formatTime(campaign.duration, 2);
        campaignImage.sprite = campaign.IntroImage;
        // The close button stays hidden while HasSeenCampaignFTUE is false.
        closeButton.SetActive(GameManager.Instance.userData.User.HasSeenCampaignFTUE);
    }

    public void Close() {
        UIManager.Instance.Close(this);
    }

    public void OnPlayTapped() {
        GameManager.Instance.userData.User.OnCampaignFTUEComplete();
        AnalyticsManager.Instance.TrackStoryModeAccept(GameManager.Instance.userData.User);
        CampaignProgressManager progress = GameManager.Instance.userData.User.campaignProgress;

        progress.StartCampaign(campaign);
        // The save's completion callback is empty, and the page opens right after the call returns
        // rather than waiting for the save.
        GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => {});
        UIManager.Instance.ShowPage(MenuPages.CampaignPage, false);
        Close();
    }

    public void OnCloseTapped() {
        AnalyticsManager.Instance.TrackStoryModeReject(GameManager.Instance.userData.User);
        Close();
    }
}
