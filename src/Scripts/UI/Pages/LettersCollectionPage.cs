/*
 * Init must run before the page is shown: it stores the user and progress, grants earned prizes,
 * marks rewards seen, saves once if anything changed, then builds the UI. UpdateUI destroys what
 * it spawned last time, which is tracked in shownObjects. It then instantiates one letter for each
 * item and one tile for each displayed reward item, so it can rerun without piling up. Update
 * refreshes the countdown each frame, and Close returns to the objectives list and reinitialises
 * it with the same user.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The page of a letter collection: its letters (owned or not) and its prizes. The prizes whose letters are all owned are given here.
/// </summary>
public class LettersCollectionPage : MenuPage
{
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text expirationText;
    [SerializeField]
    private Image topMarketingImage;
    [SerializeField]
    private Image bottomMarketingImage;
    [SerializeField]
    private LettersCollectionLetter letterPrefab;
    [SerializeField]
    private GameObject lettersContainer;
    [SerializeField]
    private UIRewardItem rewardItemPrefab;
    [SerializeField]
    private GameObject prizesContainer;

    private User user;
    private LettersCollectionProgress progress;
    private List<GameObject> shownObjects = new List<GameObject>();

    public void Init(User _user, LettersCollectionProgress _progress)
    {
        user = _user;
        progress = _progress;
        LettersCollection collection = progress.collection;

        bool changed = false;
        // The grand prize is checked on its own and appended, so the loop below grants it the same
        // way as the other prizes.
        List<LettersCollectionPrize> earnedPrizes = collection.GetEarnedRewards(user);
        if (collection.GrandPrize != null && collection.GrandPrize.IsAllOwned(user))
        {
            earnedPrizes.Add(collection.GrandPrize);
        }
        foreach (LettersCollectionPrize prize in earnedPrizes)
        {
            // Prizes already recorded as completed are skipped, so reopening the page grants
            // nothing twice.
            if (!user.LettersCollectionProgress.IsPrizeCompleted(prize))
            {
                user.AddCompletedPrize(prize);
                UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(prize.Reward, 1);
                changed = true;
            }
        }
        // MarkSeenRewards reports whether it changed anything; together with the granted prizes
        // this decides the single save below.
        if (progress.MarkSeenRewards(progress.GetUnseenRewards()))
        {
            changed = true;
        }
        if (changed)
        {
            // One save covers every prize and seen mark; nothing is saved when nothing changed.
            GameManager.Instance.saveStateManager.UpdateUser(user, () => { });
        }

        UpdateUI();
        BottomTabBar.Init(BottomBarTab.ObjectivesPage);
    }

    void UpdateUI()
    {
        LettersCollection collection = progress.collection;

        // Earlier letters and reward tiles are destroyed, so repeated calls don't stack
        // duplicates.
        foreach (GameObject go in shownObjects)
        {
            Destroy(go);
        }
        shownObjects.Clear();

        titleText.text = collection.Title;
        descriptionText.text = collection.Description;
        topMarketingImage.sprite = collection.TopMarketingSprite;
        bottomMarketingImage.sprite = collection.BottomMarketingSprite;
        // Only visibility is set here; Update writes the text every frame, even while it is
        // hidden.
        expirationText.gameObject.SetActive(collection.HasExpiration());

        foreach (LettersCollectionItem item in collection.Items)
        {
            // A letter counts as owned when the user holds at least one of its item.
            bool owned = user.QuantityForItem(item.Item) > 0;
            LettersCollectionLetter letter = Instantiate(letterPrefab);
            letter.backgroundImage.sprite = owned ? item.OwnedSprite : item.UnownedSprite;
            letter.letterOwned.text = item.DisplayLetter;
            letter.letterUnowned.text = item.DisplayLetter;
            letter.letterOwned.gameObject.SetActive(owned);
            letter.letterUnowned.gameObject.SetActive(!owned);
            letter.transform.SetParent(lettersContainer.transform, false);
            shownObjects.Add(letter.gameObject);
        }

        // A copy, so adding the grand prize leaves collection.Prizes unchanged.
        List<LettersCollectionPrize> prizes = new List<LettersCollectionPrize>(collection.Prizes);
        if (collection.GrandPrize != null)
        {
            prizes.Add(collection.GrandPrize);
        }
        foreach (LettersCollectionPrize prize in prizes)
        {
            // A prize can show several items; each becomes its own tile in the shared prizes
            // container.
            foreach (Tuple<Item, int> displayItem in prize.Reward.GetItemsDisplay())
            {
                UIRewardItem rewardItem = Instantiate(rewardItemPrefab);
                rewardItem.SetItem(displayItem.Item1, displayItem.Item2);
                rewardItem.transform.SetParent(prizesContainer.transform, false);
                shownObjects.Add(rewardItem.gameObject);
            }
        }
    }

    void Update()
    {
        // Runs every frame and reads the progress that Init stored, so Init must come before the
        // page's first frame.
        expirationText.text = UIObjectivesItem.formatTime(progress.collection.TimeUntilExpiration(), 3);
    }

    public void Close()
    {
        UIManager.Instance.ShowPage(MenuPages.ObjectiveListPage, false);
        // The list page is reinitialised with this page's user once it is active.
        UIManager.Instance.DoIfActive<ObjectiveListPage>((page) =>
        {
            page.Init(user);
        });
    }
}
