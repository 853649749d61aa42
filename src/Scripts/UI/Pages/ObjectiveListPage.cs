/*
 * Menu page that lists the user's objectives, offers a letters-collection button and counts down
 * to the daily expiration. Init collects finished rewards before UpdateUI, so the rebuilt list
 * already reflects them, and then sets the bottom tab bar. UpdateUI rebuilds the rows, marks the
 * list as viewed and decides whether the collection button can be used. Update rewrites the
 * countdown each frame and needs the user set by Init. The collection button opens the letters
 * collection page with the collection that UpdateUI chose.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ObjectiveListPage : MenuPage
{
    public GameObject ScrollContainer;

    [SerializeField]
    private UIObjectivesItem uiObjectivesPrefab;
    [SerializeField]
    private UIObjectivesItem uiObjectivesPrefabLast;
    [SerializeField]
    private Button collectionButton;
    [SerializeField]
    private Text dailyCooldownText;

    private User user;
    private List<UIObjectivesItem> objectives;
    /// <summary>
    /// The collection passed to the letters collection page; it is null when the user has none in
    /// progress.
    /// </summary>
    private LettersCollectionProgress collectionProgress;


    void Start()
    {
    }

    public void Init(User _user)
    {
        user = _user;
        user.ObjectivesProgressManager.CollectFinishedRewards();
        UpdateUI();
        BottomTabBar.Init(BottomBarTab.ObjectivesPage);
    }

    public void UpdateUI()
    {
        if (objectives == null)
        {
            objectives = new List<UIObjectivesItem>();
        }
        // Destroys the old rows first so that repeated calls do not duplicate them.
        foreach(UIObjectivesItem uiItem in objectives)
        {
            Destroy(uiItem.gameObject);
        }
        objectives.Clear();

        user.ObjectivesProgressManager.TryStartObjectives(Epoch.Current(), true);
        List<ObjectiveProgress> objProgressList = user.ObjectivesProgressManager.Progresses;
        int count = 0;
        foreach (var objProgress in objProgressList)
        {
            UIObjectivesItem go;
            // The final row uses its own prefab; for three progresses, counts 0 and 1 use the
            // normal prefab and count 2 uses the last one.
            if (count == objProgressList.Count-1)
            {
                go = Instantiate(uiObjectivesPrefabLast);
            }
            else
            {
                go = Instantiate(uiObjectivesPrefab);
            }
            go.Init(objProgress);
            // Activated explicitly, so the row shows even if the prefab is stored inactive.
            go.gameObject.SetActive(true);
            go.gameObject.transform.SetParent(ScrollContainer.transform, false);
            objectives.Add(go);
            count++;
        }
        user.ObjectivesProgressManager.OnObjectiveListViewed();

        //TRY TO SHOW DAILY COLLECTION BUTTON
        collectionProgress = null;
        var tmpDictionary = user.LettersCollectionProgress.InProgressCollections;
        // Keeps whichever pair the dictionary enumerates last, so only one of several in-progress
        // collections is offered; with none, the value stays null and the button is disabled.
        foreach (var pair in tmpDictionary)
        {
            collectionProgress = pair.Value;
        }
        collectionButton.interactable = collectionProgress != null;

        dailyCooldownText.text = UIObjectivesItem.formatTime(user.ObjectivesProgressManager.GetCurrentDailyExpiration() - Epoch.Current(), 3);
    }

    public void OnClickLettersCollectionButton()
    {
        UIManager.Instance.ShowPage(MenuPages.LettersCollectionPage, false);
        UIManager.Instance.DoIfActive((LettersCollectionPage obj) => { obj.Init(user, collectionProgress); });
    }

    public void Close()
    {
        UIManager.Instance.ShowPage(MenuPages.MainPage, false);
    }

    public void OnSettingsButton()
    {
        // Closes the mission toasts popup if it is open before switching to the profile page.
        UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
        SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
        UIManager.Instance.ShowPage(MenuPages.ProfilePage, false).GetComponent<ProfilePage>().Open(GameManager.Instance.userData.User);
    }

    void Update()
    {
        dailyCooldownText.text = UIObjectivesItem.formatTime(user.ObjectivesProgressManager.GetCurrentDailyExpiration() - Epoch.Current(), 3);
    }
}
