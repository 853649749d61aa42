/*
 * Shows one intro slide image and records an analytics event for its id when Init runs. A tap
 * closes the popup and then runs the callback passed to Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FtueSlidePopup : MonoBehaviour 
{
	[SerializeField]
	private Image slide;

	private FtueSlideData data;
	private Action closeCallback;

    public void Init(FtueSlideData slideData, Action callback) {
        this.data = slideData;
        this.closeCallback = callback;

        slide.sprite = data.SlideSprite;

        AnalyticsManager.Instance.TrackShowNuxSlide(GameManager.Instance.userData.User, data.slideId);
    }

	public void Close()
	{
		UIManager.Instance.Close(this);
		if (closeCallback != null) {
			closeCallback();
		}
	}

	public void OnTap()
	{
		Close();
	}
}
