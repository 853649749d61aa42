using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CampaignChestRevealPopup : MonoBehaviour {
    [SerializeField] private Image chestImageInitial;
    [SerializeField] private Image chestImageOpen;
    
    //hard coding that there are 2 rewards
    [SerializeField] private List<GameObject> rewardCurrencyRoot;
    [SerializeField] private List<GameObject> rewardChampRoot;
    [SerializeField] private List<Image> rewardChampImage;
    [SerializeField] private List<Text> rewardChampText;
    [SerializeField] private List<Image> rewardCurrencyImage;
    [SerializeField] private List<Text> rewardCurrencyText;

    [SerializeField] private Animator animator;

    private CampaignTreasureNode node;
    private CampaignProgress progress;

    public void Show(CampaignTreasureNode _node, CampaignProgress _progress) {
        node = _node;
        progress = _progress;
        
        chestImageInitial.sprite = _node.ChestClosedImage;
        chestImageOpen.sprite = _node.ChestOpenedImage;
        
        foreach (var rewardRoot in rewardCurrencyRoot) {
            rewardRoot.SetActive(false);
        }
        foreach (var rewardRoot in rewardChampRoot) {
            rewardRoot.SetActive(false);
        }

        var i = 0;
        foreach (var rewardItem in _node.reward.Items) {
            if (i >= 2) {break;}
            var item = GameManager.Instance.itemManager.getItemById(rewardItem.Key);
            if (item.Type == "Champ") {
                //Items rewards can give Champs and fragments. If it's a champ that doesn't exist/has already been granted, instead show the conversion rate Currency
                var champ = ChampManager.Instance.ChampForId(rewardItem.Key);
                if (GameManager.Instance.userData.User.GetOwnedStatus(champ) == OwnedStatus.Owned) {
                    foreach (var price in champ.PrimaryOffer.Prices.Items) {
                        if (i >= 2) {break;}
                        var currency = GameManager.Instance.itemManager.getItemById(price.Key);
                        if (currency.Type == "Currency") {
                            SetupRewardUI(i++, currency, price.Value);
                        }
                    }
                }
                else {
                    rewardCurrencyRoot[i].SetActive(false);
                    rewardChampRoot[i].SetActive(true);
                    rewardChampImage[i].sprite = champ.ChampIcon;
                    rewardChampText[i++].text = champ.champName;
                }
            }
            else {
                SetupRewardUI(i++, item, rewardItem.Value);
            }
        }
    }

    private void SetupRewardUI(int index, Item item, int amount) {
        rewardCurrencyRoot[index].SetActive(true);
        rewardChampRoot[index].SetActive(false);
        rewardCurrencyImage[index].sprite = item.Icon;
        rewardCurrencyText[index].text = amount.ToString();
    }
    
    public void Close() {
        UIManager.Instance.Close(this);
    }
    
    public void OnChestTapped() {
        animator.SetTrigger("Open");
    }

    public void OnCloseTapped() {
        //mark node as rewarded
        var index = progress.Config.GetNodeIndex(node);
        GameManager.Instance.userData.User.AddItemGroup(node.reward, 1);
        GameManager.Instance.userData.User.campaignProgress.OnCampaignNodeRewardCollected(index);
        
        GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, (() => {}));

        AnalyticsManager.Instance.TrackSoloMapChestOpened(GameManager.Instance.userData.User, progress.Config, node);
        
        UIManager.Instance.UpdateCurrencies();
        Close();
    }
}
