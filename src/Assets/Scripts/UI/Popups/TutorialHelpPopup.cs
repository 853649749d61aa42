/*
 * Steps the player through a list of tutorial help messages in speech bubbles, optionally sliding
 * a champion portrait in first and out at the end. Either Init method stores the messages and
 * callbacks, chooses which bubble shows the last message, and starts at the first one. OnConfirm,
 * OnCancel and OnNext advance the index. ShowNext either displays the current message or, once
 * past the end, finishes by running the chosen callback or closing the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class TutorialHelpPopup : MonoBehaviour
{
    [SerializeField] private GameObject singleButtonView;
    [SerializeField] private Text descriptionSingle;
    [SerializeField] private GameObject twoButtonView;
    [SerializeField] private Text descriptionTwo;

    [SerializeField] private ChampSprite champSprite;
    [SerializeField] private Animator champAnimator;

    bool isMultibutton;

    Action confirmCallback, cancelCallback;

    List<string> helpText;
    int currentIndex;

    /// <summary>
    /// Bubble and text used for the final message only; earlier messages always use the
    /// single-button bubble.
    /// </summary>
    private Text textToShow;
    private GameObject bubbleToShow;
    /// <summary>
    /// Callback run when the slides end; when null the popup closes itself instead.
    /// </summary>
    private Action toInvoke;

    public void InitSingleButton(List<string> text, Action finishedCallback)
    {
        helpText = text;
        confirmCallback = finishedCallback;

        currentIndex = 0;

        isMultibutton = false;
        // Both bubbles start hidden so nothing shows while the champion slides in.
        singleButtonView.SetActive(false);
        twoButtonView.SetActive(false);

        textToShow = descriptionSingle;
        bubbleToShow = singleButtonView;
        toInvoke = confirmCallback;

        if (champSprite != null)
        {
            // The portrait shows the default skin of a starter champion the user owns.
            var starterChamp = GameManager.Instance.userData.User.GetAnyOwnedStarterChamp();
            champSprite.SetSkin(starterChamp.DefaultSkin);
            StartCoroutine(AnimateInAndStart());
        }
        else
        {
            ShowNext();
        }
    }

    IEnumerator AnimateInAndStart()
    {
        if (UIManager.Instance.ActivePageType == MenuPages.CampaignPage)
        {
            yield return new PlayAndWaitForAnimation(champAnimator, "SlideInPartway");
        }
        else
        {
            yield return new PlayAndWaitForAnimation(champAnimator, "SlideIn");
        }
        ShowNext();
    }

    public void OnNext()
    {
        currentIndex++;
        User user = GameManager.Instance.userData.User;

        // While the user has no starter champion, each step also advances the tracked tutorial
        // state.
        if (!user.HasStarterChamp)
        {
            user.TrackAndAdvanceTutorialUXState();
        }

        ShowNext();
    }

    public void OnConfirm()
    {
        toInvoke = confirmCallback;
        OnNext();
    }

    public void OnCancel()
    {
        toInvoke = cancelCallback;
        OnNext();
    }

    public void ShowNext()
    {
        singleButtonView.SetActive(false);
        twoButtonView.SetActive(false);

        if (currentIndex < helpText.Count)
        {
            var textToDisplay = helpText[currentIndex].Replace("{name}", GameManager.Instance.userData.User.UserName);
            // With three messages, indices 0 and 1 go in the single-button bubble and index 2 goes
            // in bubbleToShow, so only the last step can show two buttons; pressing it moves the
            // index to 3 and ends the sequence.
            if (currentIndex < helpText.Count - 1)
            {
                singleButtonView.SetActive(true);
                descriptionSingle.text = textToDisplay;
            }
            else
            {
                bubbleToShow.SetActive(true);
                textToShow.text = textToDisplay;
            }
        }
        else
        {
            if(champSprite != null)
            {
                StartCoroutine(AnimateOutAndClose());
            }
            else
            {
                OnFinishedSlides();
            }
        }
    }

    IEnumerator AnimateOutAndClose()
    {
        if (UIManager.Instance.ActivePageType == MenuPages.CampaignPage)
        {
            yield return new PlayAndWaitForAnimation(champAnimator, "SlideOutPartway");
        }
        else
        {
            yield return new PlayAndWaitForAnimation(champAnimator, "SlideOut");
        }
        champSprite.SetSkin(null); //Making sure NOTHING is there
        OnFinishedSlides();
    }

    void OnFinishedSlides()
    {
        // A callback, when set, takes over closing; the popup only closes itself when there is
        // none.
        if (toInvoke != null)
        {
            toInvoke();
        }
        else
        {
            UIManager.Instance.Close(this);
        }
    }

    public void InitMultiButton(List<string> text, Action confirm, Action cancel)
    {
        confirmCallback = confirm;
        cancelCallback = cancel;

        isMultibutton = true;
        singleButtonView.SetActive(false);
        twoButtonView.SetActive(false);

        helpText = text;
        currentIndex = 0;

        textToShow = descriptionTwo;
        bubbleToShow = twoButtonView;

        if(champSprite != null)
        {
            var starterChamp = GameManager.Instance.userData.User.GetAnyOwnedStarterChamp();
            champSprite.SetSkin(starterChamp.DefaultSkin);
            StartCoroutine(AnimateInAndStart());
        }
        else
        {
            ShowNext();
        }
    }
}
