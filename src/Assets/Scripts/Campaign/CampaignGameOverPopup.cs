using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class CampaignGameOverPopup : GameOverPopup
{
    [SerializeField] private GameObject easyBorder;
    [SerializeField] private GameObject mediumBorder;
    [SerializeField] private GameObject hardBorder;

    public void OnCloseButton() {
        if (GameManager.Instance.userData.User.campaignProgress.ActiveCampaign != null) {
            UIManager.Instance.DoIfActive((InGamePage page) => {
                var campaign = GameManager.Instance.userData.User.campaignProgress.ActiveCampaign;
                page.GoToMenuState(new Dictionary<string, object> {
                    {"campaign", campaign}
                });
            });
        }
        Close();
    }

    protected override void SetOpponentUI() {
        SetOpponentStats();
        var opponent = game.RemotePlayer.AIPlayer;
        rightPlayerProfileIcon.sprite = opponent.ProfileIconSprite;
        rightPlayerName.text = opponent.UserName;
        var difficulty = opponent.GetLogic().difficulty;
        easyBorder.SetActive(difficulty < 2);
        mediumBorder.SetActive(difficulty > 1 && difficulty < 4);
        hardBorder.SetActive(difficulty > 3);
    }

    protected override void SetUserUI() {
        base.SetUserUI();
        leftPlayerName.text = "YOU";
    }

    protected override void SetWinForFirstUser(bool wasResigned, bool wasTimeout) {
        WinBanner.SetActive(true);
        LoseBanner.SetActive(false);
        leftChamp.SetDance(-1);
        leftWinShadow.SetActive(true);
        leftLoseShadow.SetActive(false);
        leftLight.SetActive(true);
    }

    protected override void SetWinForSecondUser(bool wasResigned, bool wasTimeout) {
        WinBanner.SetActive(false);
        LoseBanner.SetActive(true);
        leftChamp.SetDefeat();
        leftWinShadow.SetActive(false);
        leftLoseShadow.SetActive(true);
        leftLight.SetActive(false);
        if (wasResigned) {
            if (wasTimeout) {
                LoseBannerText.text = "YOU'VE FORFEITED!";
            }
            else {
                LoseBannerText.text = "YOU'VE RESIGNED!";
            }
        }
    }

    protected override void SetRematch() {
        var userWon = game.WinLossStatus == game.LocalPlayer.UserId;
        rematchButton.gameObject.SetActive(!userWon);
        noRematchButton.gameObject.SetActive(userWon);
    }

    public override void OnRematchMenu() {
        var progress = GameManager.Instance.userData.User.campaignProgress;
        if (progress.ActiveCampaign != null && progress.CampaignLevelBeingPlayed != null) {
            UIManager.Instance.DoIfActive((InGamePage page) => {
                var campaign = progress.ActiveCampaign;
                var level = progress.CampaignLevelBeingPlayed;
                page.GoToMenuState(new Dictionary<string, object> {
                    {"campaign", campaign},
                    {"node", campaign.GetNodeIndex(level)}
                });
            });
            Close();
        }
    }
}
