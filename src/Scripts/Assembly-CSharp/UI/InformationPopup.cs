/*
 * Shows a title and message in one of two backgrounds, with or without a support link, optionally
 * logs it as an error, and runs an optional callback when closed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InformationPopup : MonoBehaviour
{
	[SerializeField]
	private GameObject nonHelpBg;

	[SerializeField]
	private GameObject helpBg;

	[SerializeField]
	private GameObject background;
	[SerializeField]
	private GameObject okButton;
	[SerializeField]
	private LinkTextClicker emailSupportLink;

	private Action onClose;

	public void Open(string _title, string _info, bool trackAsError, bool showHelp)
	{
		this.Setup(showHelp, _title, _info);

		// Cleared so that a callback set by an earlier Open is not run on this close.
		this.onClose = null;
		
		if(trackAsError)
		{
			AnalyticsManager.Instance.TrackErrorShown(_title, _info, string.Empty, string.Empty);
		}
	}

	public void Open(string _title, string _info,  Action _onClose, bool trackAsError, bool showHelp)
	{
		this.Setup(showHelp, _title, _info);
		
		this.onClose = _onClose;
				
		if(trackAsError)
		{
			AnalyticsManager.Instance.TrackErrorShown(_title, _info, string.Empty, string.Empty);
		}
	}

	private void Setup(bool showHelp, string title, string info)
	{
		GameObject tempBG = showHelp ? this.helpBg : this.nonHelpBg;

		this.nonHelpBg.SetActive(!showHelp);
		this.helpBg.SetActive(showHelp);

		this.background.SetActive(true);

		// Both backgrounds must have children named Title and Information that hold a Text
		// component.
		tempBG.transform.Find("Title")
			.gameObject.GetComponent<Text>().text = title;
		tempBG.transform.Find("Information")
			.gameObject.GetComponent<Text>().text = info;
		this.emailSupportLink.gameObject.SetActive(showHelp);
		this.emailSupportLink.urls.Add(
			"SUPPORTLINK", GameManager.Instance.designInformation.supportLink);
	}

	public void Close()
	{
		UIManager.Instance.Close(this);
		// The popup is closed first, and the callback runs after that.
		if(this.onClose != null)
		{
			this.onClose();
		}
	}
}
