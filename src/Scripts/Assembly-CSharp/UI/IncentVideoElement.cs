/*
 * Shows a rewarded-video button that is enabled only while an ad is ready, polling readiness every
 * frame and redrawing the view only when it changes. Tapping plays the ad, grants and saves the
 * reward on success, and rebuilds any open IAP page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IncentVideoElement : MonoBehaviour 
{
	[SerializeField]
	private Text label;
	[SerializeField]
	private Button button;

	private bool videoAvailable;


	public void Init()
	{
		this.videoAvailable = AdsManager.Instance.IsRewardedVideoReady();
		if(this.videoAvailable)
		{
			this.SetupVideoAvailableView();	
		}
		else
		{
			this.SetupNoVideoView();
		}
	}
	
	public void Update()
	{
		bool ready = AdsManager.Instance.IsRewardedVideoReady();
		if(ready != this.videoAvailable)
		{
			this.videoAvailable = ready;
			if(ready)
			{
				this.SetupVideoAvailableView();	
			}
			else
			{
				this.SetupNoVideoView();
			}
		}
	}

	private void SetupVideoAvailableView()
	{
		this.button.interactable = true;
		this.label.text = "Watch a video now for some money.";
	}

	private void SetupNoVideoView()
	{
		this.button.interactable = false;
		this.label.text = "Thanks for watching! Check back later for more videos.";
	}

	public void OnTap()
	{
		AdsManager.Instance.ShowRewardAd((success, rewardType, rewardAmount) => 
		{
			if(success)
			{
				ItemGroup dropped = null;
				// A reward type naming a drop group yields a random drop from that group; any
				// other type grants that item directly, with the amount truncated to int.
				if(GameManager.Instance.dropManager.IsDropGroup(rewardType))
				{
					dropped = GameManager.Instance.dropManager.GetDropGroup(rewardType).GetRandomDrop("incentVideo");
				}
				else
				{
					dropped = new ItemGroup(new Dictionary<string, int>{ {rewardType, (int)rewardAmount } });
				}

				GameManager.Instance.userData.User.AddItemGroup(dropped, 1);
				GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => { });

				UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(dropped, 1);
				AnalyticsManager.Instance.TrackRewardAdWatched(GameManager.Instance.userData.User, dropped);
				
			}
			// Runs whether or not the ad succeeded. ResetPage destroys and recreates this element,
			// so the new one re-reads video readiness.
			if(UIManager.Instance.IsPopupActive(MenuPopups.IapPopup))
			{
				IapsPage page = UIManager.Instance.GetActivePopup(MenuPopups.IapPopup).GetComponent<IapsPage>();
				if(page != null)
				{
					page.ResetPage();
				}
			}
		});
	}
}
