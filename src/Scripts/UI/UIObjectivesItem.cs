/*
 * Displays one objective slot and lets the player collect or discard it. Init stores the
 * ObjectiveProgress, and optionally a popup to close, then calls UpdateUI. UpdateUI picks one of
 * four containers (cooldown, error, completed or active) and rebuilds the reward icons. Update
 * runs each frame: it refreshes the expiry countdown, discards unaccomplished objectives once
 * expired, and either ticks the cooldown text or re-runs UpdateUI. Collect and Trash change the
 * progress, refresh any open objective list and letters pages, and save the user.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class UIObjectivesItem : MonoBehaviour
{

    public GameObject cooldownContainer;
    public GameObject activeContainer;
    public GameObject errorContainer;
    public GameObject completedContainer;

    public Image objectiveIcon;
    public Image objectiveIconCompleted;
    public Image progressMeterFill;
    public GameObject progressMeterFull;
    public Text progressText;
    public Text cooldownText;

    public UIRewardItem uiRewardItemPrefab;
    public GameObject rewardContainer;
    public GameObject trashButton;

    public Text expirationText;

    public GameObject activeBannerEasy;
    public GameObject activeBannerMedium;
    public GameObject activeBannerHard;

    public GameObject completeBannerEasy;
    public GameObject completeBannerMedium;
    public GameObject completeBannerHard;

    /// <summary>
    /// Set only by the two-argument Init; Close does nothing while it is unset.
    /// </summary>
    private MissionToastsPopup parent;
    /// <summary>
    /// Reward icons spawned by the last UpdateUI, created lazily there and destroyed at the start
    /// of each following UpdateUI.
    /// </summary>
    private List<UIRewardItem> rewardItems;

    private ObjectiveProgress progress;

    /// <summary>
    /// Init must run before the first Update, which reads progress without a null check.
    /// </summary>
    public void Init(ObjectiveProgress _progress)
    {
        progress = _progress;
        UpdateUI();
    }

    public void Init(ObjectiveProgress _progress, MissionToastsPopup _parent)
    {
        parent = _parent;
        progress = _progress;
        UpdateUI();
    }

    private void Update()
    {
        int currTime = Epoch.Current();
        Objective currentObjective = progress.Objective;
        if (progress.HasExpirationDate)
        {
            expirationText.gameObject.SetActive(true);

            // An expired accomplished objective is kept and only its trash button is hidden. Any
            // other expired one is trashed here, without the save and page refresh that Trash
            // performs.
            if (progress.IsExpired())
            {
                expirationText.text = "Expired (" + (Epoch.Current() - progress.ExpirationDate) + " seconds ago)";
                if (progress.Status == ObjectiveStatus.Accomplished)
                {
                    trashButton.SetActive(false);
                }
                else
                {
                    progress.Trash(true);
                }
            }
            else
            {
                // Remaining time is shown in up to three units, e.g. 90061 seconds gives "1d 1h
                // 1m".
                expirationText.text = formatTime(progress.ExpirationDate - Epoch.Current(), 3) + "";
            }
        }
        else
        {
            expirationText.gameObject.SetActive(false);
        }

        // While the slot has no objective and its cooldown still lies ahead, only the countdown
        // text changes. Otherwise the whole UI, reward icons included, is rebuilt on every frame.
        if (currentObjective == null && progress.Cooldown > currTime)
        {
            cooldownText.text = formatTime(progress.Cooldown - currTime, 3);
        }
        else
        {
            UpdateUI();
        }
    }

    public void Collect()
    {
        int currTime = Epoch.Current();
        Objective currentObjective = progress.Objective;

        // Only accomplished objectives can be collected; any other status leaves everything
        // unchanged.
        if (progress.Status == ObjectiveStatus.Accomplished)
        {
            User user = GameManager.Instance.userData.User;

            progress.Collect(true);

            UIManager.Instance.DoIfActive<ObjectiveListPage>((obj) =>
            {
                obj.UpdateUI();
            });

            // The letters page is re-initialised with the user's progress for the reward's
            // collection.
            if (progress.LetterReward != null)
            {
                UIManager.Instance.DoIfActive<LettersCollectionPage>((obj) =>
                {
                    obj.Init(user, user.LettersCollectionProgress.GetProgress(progress.LetterReward.Collection));
                });
            }

            // Saved after the open pages are refreshed; the completion callback is empty, so the
            // save result is not acted on.
            GameManager.Instance.saveStateManager.UpdateUser(user, () => { });
        }
    }
    public void Trash()
    {
        int currTime = Epoch.Current();
        Objective currentObjective = progress.Objective;

        // Only expired objectives that were not accomplished can be trashed. Here the save happens
        // before the pages refresh, the reverse of the order in Collect.
        if(progress.Status != ObjectiveStatus.Accomplished && progress.IsExpired())
        {
            User user = GameManager.Instance.userData.User;

            progress.Trash(true);

            GameManager.Instance.saveStateManager.UpdateUser(user, () => { });

            UIManager.Instance.DoIfActive<ObjectiveListPage>((obj) =>
            {
                obj.UpdateUI();
            });

            if (progress.LetterReward != null)
            {
                UIManager.Instance.DoIfActive<LettersCollectionPage>((obj) =>
                {
                    obj.Init(user, user.LettersCollectionProgress.GetProgress(progress.LetterReward.Collection));
                });
            }
        }
    }

    /// <summary>
    /// Shows or hides a banner; when shown, it writes the objective description into a child named
    /// "Description", which must exist.
    /// </summary>
    void SetUpBanner(GameObject root, bool active)
    {
        root.SetActive(active);
        if (!active)
            return;

        var title = root.transform.Find("Description").GetComponent<Text>();
        title.text = progress.Objective.Description;
    }

    public void UpdateUI()
    {
        int currTime = Epoch.Current();
        Objective currentObjective = progress.Objective;

        if (rewardItems == null)
        {
            rewardItems = new List<UIRewardItem>();
        }
        // Clearing first keeps icons from piling up, since UpdateUI runs on every frame outside
        // cooldown.
        foreach (var oldRewardItem in rewardItems)
        {
            Destroy(oldRewardItem.gameObject);
        }
        rewardItems.Clear();

        // The branches are exclusive and each leaves exactly one of the four containers active.
        // The cooldown text here is raw seconds; Update replaces it with formatTime output on
        // later frames.
        if (currentObjective == null && progress.Cooldown > currTime)
        {
            cooldownContainer.SetActive(true);
            cooldownText.text = (progress.Cooldown - currTime) + "";
            activeContainer.SetActive(false);
            errorContainer.SetActive(false);
            completedContainer.SetActive(false);
        }
        else if (currentObjective == null)
        {
            cooldownContainer.SetActive(false);
            activeContainer.SetActive(false);
            errorContainer.SetActive(true);
            completedContainer.SetActive(false);
        }
        else if (progress.Status == ObjectiveStatus.Collected)
        {
            cooldownContainer.SetActive(false);
            activeContainer.SetActive(false);
            errorContainer.SetActive(false);
            completedContainer.SetActive(true);

            // Exactly one banner shows when SlotId is "Easy", "Medium" or "Hard"; any other value
            // hides all three.
            SetUpBanner(completeBannerEasy, progress.SlotId == "Easy");
            SetUpBanner(completeBannerMedium, progress.SlotId == "Medium");
            SetUpBanner(completeBannerHard, progress.SlotId == "Hard");

            objectiveIconCompleted.sprite = progress.Objective.Icon;
        }
        else
        {
            cooldownContainer.SetActive(false);
            activeContainer.SetActive(true);
            errorContainer.SetActive(false);
            completedContainer.SetActive(false);

            SetUpBanner(activeBannerEasy, progress.SlotId == "Easy");
            SetUpBanner(activeBannerMedium, progress.SlotId == "Medium");
            SetUpBanner(activeBannerHard, progress.SlotId == "Hard");

            objectiveIcon.sprite = progress.Objective.Icon;
            // Multiplying by 1f forces float division, so 3 of 10 gives 0.3 rather than integer 0.
            // Progress above the required amount gives a value over 1.
            progressMeterFill.fillAmount = 1f * progress.Progress / progress.Objective.RequiredAmount;
            progressMeterFull.SetActive(progress.Progress >= progress.Objective.RequiredAmount);
            progressText.text = progress.Progress + "/" + progress.Objective.RequiredAmount + " Completed";

            UIRewardItem uiRewardItem;

            // The letter reward, if any, is placed ahead of the item rewards.
            if (progress.LetterReward != null)
            {
                uiRewardItem = Instantiate(uiRewardItemPrefab);
                uiRewardItem.SetLettersCollectionItem(progress.LetterReward);
                uiRewardItem.gameObject.transform.SetParent(rewardContainer.transform, false);
                rewardItems.Add(uiRewardItem);
            }
            List<Tuple<Item, int>> displayItems = progress.Reward.GetItemsDisplay();
            foreach (Tuple<Item, int> displayItem in displayItems)
            {
                if(displayItem.Item1.Type == "XP") { //Hide the XP from the preview
                    continue;
                }

                uiRewardItem = Instantiate(uiRewardItemPrefab);
                uiRewardItem.SetItem(displayItem.Item1, displayItem.Item2);
                uiRewardItem.SetRewardContext(UIRewardItem.RewardContext.Objective);
                uiRewardItem.gameObject.transform.SetParent(rewardContainer.transform, false);
                rewardItems.Add(uiRewardItem);
            }
        }
    }

    /// <summary>
    /// Peels off the largest unit that fits, returns it as text and leaves the remainder in
    /// secondsAgo. Months count as 30 days and years as 365. Thresholds are strict, so exactly 60
    /// gives "60s" and exactly 3600 gives "60m" with remainder 0. A non-positive value, or one over
    /// ten years, returns empty.
    /// </summary>
    private static string getNextFormatTimeTerm(ref int secondsAgo)
    {
        if (secondsAgo <= 0 || secondsAgo > 10 * 365 * 24 * 60 * 60) // More than 10 years doesn't make sense in this context.
        {
            return string.Empty;
        }

        string term;
        int termSeconds;

        if (secondsAgo > 365 * 24 * 60 * 60)
        {
            termSeconds = 365 * 24 * 60 * 60;
            term = (secondsAgo / termSeconds) + "y";
        }
        else if (secondsAgo > 30 * 24 * 60 * 60)
        {
            termSeconds = 30 * 24 * 60 * 60;
            term = (secondsAgo / termSeconds) + "mo";
        }
        else if (secondsAgo > 7 * 24 * 60 * 60)
        {
            termSeconds = 7 * 24 * 60 * 60;
            term = (secondsAgo / termSeconds) + "wk";
        }
        else if (secondsAgo > 24 * 60 * 60)
        {
            termSeconds = 24 * 60 * 60;
            term = (secondsAgo / termSeconds) + "d";
        }
        else if (secondsAgo > 60 * 60)
        {
            termSeconds = 60 * 60;
            term = (secondsAgo / termSeconds) + "h";
        }
        else if (secondsAgo > 60)
        {
            termSeconds = 60;
            term = (secondsAgo / termSeconds) + "m";
        }
        else
        {
            // Seconds are the smallest unit, so the remainder is zeroed and the next call returns
            // empty.
            term = secondsAgo + "s";
            secondsAgo = 0;
            return term;
        }

        secondsAgo = secondsAgo % termSeconds;
        return term;
    }

    /// <summary>
    /// Joins up to numTerms units with spaces and stops early when a term comes back empty. With 3
    /// terms, 90061 gives "1d 1h 1m", 3600 gives "60m", and 0 or a negative value gives an empty
    /// string.
    /// </summary>
    public static string formatTime(int secondsAgo, int numTerms)
    {
        string formMatTime = string.Empty; // "3wk 3d 3h"

        for (int i = numTerms; i > 0; --i)
        {
            string currentTerm = getNextFormatTimeTerm(ref secondsAgo);

            if (currentTerm == string.Empty)
            {
                return formMatTime;
            }

            if (formMatTime != string.Empty)
            {
                formMatTime += " ";
            }

            formMatTime += currentTerm;
        }

        return formMatTime;
    }

    /// <summary>
    /// Closes the owning popup only if one was passed to Init.
    /// </summary>
    public void Close()
    {
        if (parent)
        {
            parent.Close();
        }
    }
}
