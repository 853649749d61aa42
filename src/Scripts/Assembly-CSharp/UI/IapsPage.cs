/*
 * Builds the in-app purchase popup: one element per configured offer, grouped by tab index, with
 * at most one rewarded-video element in tab 1. Show and ResetPage destroy the old elements,
 * rebuild them under a single container and then call ShowCurrentTab. ShowCurrentTab activates
 * only the current tab's elements and swaps tab buttons for highlight images. Show also reads the
 * IapPrompt config to decide whether an overlay dialog with a link is shown.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/*	
 *	Class:   IapsPage
 *	Purpose: Manages the list of IAP offers and their current visible state
 */

public class IapsPage : MonoBehaviour
{
	[SerializeField]
	private GameObject iapElementsContainer;
	[SerializeField]
	private UIIapElement iapElemPrefab;
	[SerializeField]
	private IncentVideoElement videoElemPrefab;

	// Message to ask email
	[SerializeField]
	private GameObject iapOverlayDialog;
	[SerializeField]
	private Text iapDialogTitle;
	[SerializeField]
	private TextMeshProUGUI iapDialogDescription;
	private string promptLink;

	private Dictionary<int, List<GameObject>> iapList = new Dictionary<int, List<GameObject>>(); //id == Tab Num
	private int currentTab;

	[SerializeField]
	private List<Button> TabButtons;

	[SerializeField]
	private List<Image> TabImages;

	public void Show(int tab)
	{
		// Only show prompt IAP prompt message if enabled
		JSONObject jsonObject = GameManager.Instance.configManager.GetJsonObject("IapPrompt");

		// A missing ShowPrompt key is treated as false, which hides the overlay.
		if (jsonObject["ShowPrompt"] != null && jsonObject["ShowPrompt"].AsBool)
		{
			this.iapOverlayDialog.gameObject.SetActive(true);
			this.iapDialogTitle.text = jsonObject["PromptTitle"];
			this.iapDialogDescription.text = jsonObject["PromptDescription"];
			this.promptLink = jsonObject["PromptLink"];
		}
		else
		{
			this.iapOverlayDialog.gameObject.SetActive(false);
		}
		
		if (this.iapList.Count >= 0)
		{
			this.ClearList();
		}

		// Newly instantiated elements are all active, so ShowCurrentTab must run after creation to
		// hide the other tabs.
		this.CreateIapList();

		this.currentTab = tab;
		this.ShowCurrentTab();

		UIManager.Instance.UpdateCurrencies();
	}

	/// <summary>
	/// Rebuilds the elements without changing currentTab; IncentVideoElement calls this after a
	/// rewarded video so offers and video availability are refreshed.
	/// </summary>
	public void ResetPage()
	{
		this.ClearList();
		this.CreateIapList();
		this.ShowCurrentTab();
	}

	public void ClearList()
	{
		foreach (KeyValuePair<int, List<GameObject>> tabList in this.iapList)
		{
			foreach (GameObject elem in tabList.Value)
			{
				Destroy(elem);
			}
		}
		this.iapList.Clear();
	}

	private void CreateIapList()
	{
		Dictionary<string, IapOffer> iaps = GameManager.Instance.iapManager.iapOffers;

		List<IapOffer> sortedIapList = new List<IapOffer>();
		foreach (KeyValuePair<string, IapOffer> entry in iaps)
		{
			IapOffer element = entry.Value;
			if (element.IsConfigured())
			{
				// Offers granting ad removal days are dropped entirely while ShouldShowAdIapOffer
				// is false.
				if(element.AdRemoveDays > 0)
				{							
					// Only show ad removal offer if ads are currently configured to show interstitials
					if(!AdsManager.Instance.ShouldShowAdIapOffer())
					{
						continue;
					}
				}
				
				sortedIapList.Add(element);
			}
		}

		// Sort by priority ascending (lowest first)
		sortedIapList.Sort(
			delegate (IapOffer x, IapOffer y)
			{
				return -y.Priority.CompareTo(x.Priority);
			});

		if (GameManager.Instance.designInformation.ShowVideoAdButton)
		{
			// Added before the offers, so it becomes the first child of the container.
			IncentVideoElement elem = Instantiate(this.videoElemPrefab);
			elem.Init();
			elem.transform.SetParent(this.iapElementsContainer.transform, false);
			
			if (!this.iapList.ContainsKey(1))
			{
				this.iapList[1] = new List<GameObject>();
			}
			this.iapList[1].Add(elem.gameObject);
		}

		foreach (IapOffer element in sortedIapList)
		{
			if (!this.iapList.ContainsKey(element.TabIndex))
			{
				this.iapList[element.TabIndex] = new List<GameObject>();
			}

			UIIapElement elem = Instantiate(this.iapElemPrefab);
			elem.InitWithIapOffer(element);
			elem.transform.SetParent(this.iapElementsContainer.transform, false);
			this.iapList[element.TabIndex].Add(elem.gameObject);
		}
	}

	public void closePage()
	{
		UIManager.Instance.ClosePopup(MenuPopups.IapPopup);
	}

	public void onRestore()
	{
		GameManager.Instance.purchaser.RestorePurchases();
	}

	public void SetTabHardCurrency()
	{
		this.currentTab = 0;
		this.ShowCurrentTab();
	}

	public void SetTabSoftCurrency()
	{
		this.currentTab = 1;
		this.ShowCurrentTab();
	}

	/// <summary>
	/// TabButtons and TabImages are indexed in parallel: the current tab shows its image and hides
	/// its button, and every other tab does the reverse. Elements whose TabIndex never matches
	/// currentTab stay hidden.
	/// </summary>
	public void ShowCurrentTab()
	{
		for (int i = 0; i < this.TabButtons.Count; i++)
		{
			this.TabButtons[i].gameObject.SetActive(this.currentTab != i);
			this.TabImages[i].gameObject.SetActive(this.currentTab == i);
		}
		foreach (KeyValuePair<int, List<GameObject>> tabList in this.iapList)
		{
			foreach (GameObject elem in tabList.Value)
			{
				elem.gameObject.SetActive(tabList.Key == this.currentTab);
			}
		}
	}

	public void OnSendEmailButton()
	{
		// Opens the link read from config in Show, then closes the popup.
		Application.OpenURL(this.promptLink);
		this.closePage();
	}
}
