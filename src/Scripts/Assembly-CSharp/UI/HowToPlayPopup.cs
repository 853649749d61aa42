/*
 * Pages through a list of slide objects one at a time, showing only the active slide and hiding
 * the left or right arrow at either end.
 */
using System.Collections.Generic;
using UnityEngine;

public class HowToPlayPopup : MonoBehaviour
{
	public List<GameObject> slides;
	/// <summary>
	/// Starts at 0, so the first slide is treated as the one visible when the popup opens.
	/// </summary>
	int activeSlide;
	public GameObject leftArrow;
	public GameObject rightArrow;

	public void NextSlide()
	{
		if(activeSlide < slides.Count - 1)
		{
			slides[activeSlide].SetActive(false);

			activeSlide++;

			slides[activeSlide].SetActive(true);

			leftArrow.SetActive(true);
			rightArrow.SetActive(activeSlide < slides.Count - 1 ? true : false);
		}
	}

	public void PreviousSlide()
	{
		if(activeSlide > 0)
		{
			slides[activeSlide].SetActive(false);

			activeSlide--;

			slides[activeSlide].SetActive(true);

			leftArrow.SetActive(activeSlide > 0 ? true : false);
			rightArrow.SetActive(true);
		}
	}

	public void Close()
	{
		UIManager.Instance.Close(this);
	}
}
