/*
 * Lets the player pay soft currency to skip a campaign node's cooldown, and shows the countdown
 * and cost while waiting. Show stores the CampaignProgress and fills in the coin balance. Update
 * then refreshes the time and cost every frame, and closes the popup once the timer reaches zero.
 * OnPlayNowTapped spends the current skip cost and, on success, marks the node Available, saves
 * the user and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class CampaignTimerSkipPopup : MonoBehaviour {

	[SerializeField] private Text coinsAmount; // Number of coins that player has
	[SerializeField] private Text timeRemaining;
	[SerializeField] private Text coinsCost;

	CampaignProgress progress;

	/// <summary>
	/// Must run before the first Update, which reads progress. The coin balance is set only here
	/// and is not refreshed per frame.
	/// </summary>
	public void Show(CampaignProgress campaignProgress) {
		progress = campaignProgress;
		coinsAmount.text = GameManager.Instance.userData.User.Inventory.VisualQuantityForItemId(Item.SoftCurrency).ToString();
		Update();
	}

	public void Update() {
		// Clamped so that a negative remaining time shows as 0 and still triggers the close below.
		int time = Math.Max(0, progress.NodeCooldownTimeLeft);
		int coins = progress.NodeCooldownCurrentSkipCost;
		timeRemaining.text = UIObjectivesItem.formatTime(time, 3);
		coinsCost.text = coins.ToString();

		if(time == 0) {
			UIManager.Instance.CloseIfOpenPopup(MenuPopups.ConfirmationPopup);
			UIManager.Instance.Close(this);
		}
	}

	public void OnCloseTapped() {
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ButtonPress);
		UIManager.Instance.Close(this);
	}

	public void OnPlayNowTapped() {
		// The cost is read again at tap time rather than taken from the label.
		int skipCost = progress.NodeCooldownCurrentSkipCost;
		string nodeId = progress.Config.nodes[progress.ProgressNodeIndex].nodeId;

		var cost = new Dictionary<string, int>();
		cost[Item.SoftCurrency] = skipCost;
		ItemGroup group = new ItemGroup(cost);

		// Spends one unit of the group. The first callback runs on success, and the empty second
		// callback leaves this popup as it is.
		GameManager.Instance.userData.User.TrySpendItemGroup(group, 1, () => {
			// Track Analytics
			int levelNumber = -1;
			// The level number stays -1 when the current node isn't a CampaignLevelNode.
			CampaignLevelNode node = progress.Config.nodes[progress.ProgressNodeIndex] as CampaignLevelNode;
			if(node != null) {
				levelNumber = progress.Config.GetLevelNumber(node);
			}
			AnalyticsManager.Instance.TrackSoloMapNodeTimerSkipped(GameManager.Instance.userData.User, progress.Config, levelNumber, group.Items[Item.SoftCurrency]);

			progress.SetNodeProgressState(CampaignProgress.NodeState.Available);
			GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => { });
			UIManager.Instance.Close(this);
			UIManager.Instance.UpdateCurrencies();
		}, () => {}, nodeId, "CampaignNodeSkip");
	}

	public void OnCoinTapped() {
		// Repeated taps never open a second IAP popup while one is active.
		if(!UIManager.Instance.IsPopupActive(MenuPopups.IapPopup)) {
			IapsPage iapsPage = UIManager.Instance.ShowPopup(MenuPopups.IapPopup).GetComponent<IapsPage>();
			iapsPage.Show(1);
			// Track Analytics
			AnalyticsManager.Instance.TrackIapButtonsTapped(GameManager.Instance.userData.User, UIManager.Instance.ActivePageType, false);
		}
	}
}
