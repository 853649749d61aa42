/*
 * Shows a toast for one objective: the meter and count animate from the last seen amount to the
 * current amount over about a second, then hold, mark the progress seen, close and try to collect
 * the reward. Init stores the ObjectiveProgress, and UpdateUI sets the icon, banner and state
 * views before starting the UpdateProgress coroutine. animProgress is shared state: -1 means no
 * animation is pending, which OnResumed checks before restarting the coroutine after OnPaused hid
 * the toast.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class UIObjectivesProgressToast : MonoBehaviour
{
    public Image objectiveIcon;

    public ProgressBarController progressMeter;
    public Text progressText;

    public ProgressBarController progressMeterComplete;
    public Text progressTextComplete;

    public GameObject CompleteState;
    public GameObject IncompleteState;

    public GameObject BannerEasy;
    public GameObject BannerMedium;
    public GameObject BannerHard;

    public GameObject CompleteButton;

    /// <summary>
    /// -1 means idle. UpdateProgress moves it from 0 to 1, and Collect sets it back to -1.
    /// </summary>
    private float animProgress = -1;
    private ObjectiveProgress progress;

    private int startProgress;
    private int endProgress;
    private int totalProgress;

    private bool isComplete;

    /// <summary>
    /// Never reset, so the progress sound plays at most once per instance, even when the animation
    /// restarts.
    /// </summary>
    private bool hasPlayedSound;

    public void Init(ObjectiveProgress _progress)
    {
        progress = _progress;
        UpdateUI();
    }

    public void UpdateUI()
    {
        objectiveIcon.sprite = progress.Objective.Icon;

        SetUpBanner(BannerEasy, progress.SlotId == "Easy");
        SetUpBanner(BannerMedium, progress.SlotId == "Medium");
        SetUpBanner(BannerHard, progress.SlotId == "Hard");

        isComplete = progress.Progress >= progress.Objective.RequiredAmount;

        // Stays hidden until the animation ends at the required amount, and Collect acts only when
        // it is shown.
        CompleteButton.SetActive(false);

        CompleteState.SetActive(isComplete);
        IncompleteState.SetActive(!isComplete);

        startProgress = progress.SeenProgress;
        endProgress = progress.Progress;
        totalProgress = progress.Objective.RequiredAmount;

        // Example: SeenProgress 3 of RequiredAmount 10 starts the meter at 0.3.
        progressMeter.percent = 1f * startProgress / totalProgress;
        progressText.text = startProgress + "/" + totalProgress;

        progressMeterComplete.percent = 1f * startProgress / totalProgress;
        progressTextComplete.text = progressText.text;

        StartCoroutine(UpdateProgress());
    }

    void SetUpBanner(GameObject root, bool active)
    {
        root.SetActive(active);
        if (!active)
            return;

        // Only the active banner needs a child named "Description". If SlotId matches no
        // difficulty, all banners stay hidden.
        var title = root.transform.Find("Description").GetComponent<Text>();
        title.text = progress.Objective.Description;
    }

    public void OnPaused()
    {
        gameObject.SetActive(false);
    }

    public void OnResumed()
    {
        if (!gameObject.activeSelf && animProgress > -1)
        {
            gameObject.SetActive(true);
            // Hiding the object stopped the coroutine, and UpdateProgress restarts the animation
            // from 0.
            StartCoroutine(UpdateProgress());
        }
    }

    public IEnumerator UpdateProgress()
    {
        animProgress = 0;
        while (animProgress < 1)
        {
            // The animation is driven by scaled frame time, so it runs about one second.
            animProgress += Time.deltaTime;

            if(animProgress > 1)
            {
                animProgress = 1;
            }

            float pseudoProgress = Mathf.Lerp(startProgress, endProgress, animProgress);
            progressMeter.percent = 1f * pseudoProgress / totalProgress;
            // Rounds to nearest: from 3 to 7 at 0.4, pseudoProgress is 4.6, which shows "5/10".
            progressText.text = (int)(pseudoProgress + .5) + "/" + totalProgress;

            progressMeterComplete.percent = 1f * pseudoProgress / totalProgress;
            progressTextComplete.text = progressText.text;

            yield return null;

            // This is checked after the yield, so the sound starts one frame after progress passes
            // 0.05.
            if(animProgress > .05 && !hasPlayedSound)
            {
                SoundManager.PlaySoundForTrigger(SoundEffectTrigger.MissionProgress);
                hasPlayedSound = true;
            }
        }

        // A completed objective shows the collect button and holds for 6 seconds, while other
        // toasts hold for 4.
        if (endProgress >= totalProgress)
        {
            CompleteButton.SetActive(true);
            SoundManager.PlaySoundForTrigger(SoundEffectTrigger.MissionComplete);
            yield return new WaitForSeconds(6f);
        }
        else
        {
            yield return new WaitForSeconds(4f);
        }

        // This runs after the hold, so the next toast starts animating from this amount.
        progress.MarkProgressSeen();

        UIManager.Instance.DoCloseToast(gameObject);
        gameObject.SetActive(false);
        Collect();
    }

    public void OnCompleteButton()
    {
        UIManager.Instance.DoCloseToast(gameObject);
        Collect();
    }

    public void OnCloseButton()
    {
        UIManager.Instance.DoCloseToast(gameObject);
        Collect();
    }

    public void Collect()
    {
        animProgress = -1;
        // Closing before the complete button appears collects nothing.
        if(!CompleteButton.gameObject.activeSelf)
        {
            return;
        }

        User user = GameManager.Instance.userData.User;

        bool isCollected = progress.Collect(true);
		if(isCollected && progress.LetterReward != null)
        {
            UIManager.Instance.DoIfActive<LettersCollectionPage>((obj) =>
            {
                obj.Init(user, user.LettersCollectionProgress.InProgressCollections[progress.LetterReward.Collection]);
            });
        }

        // Saves the user even when nothing was collected, with an empty callback.
        GameManager.Instance.saveStateManager.UpdateUser(user, () => { });
    }
}
