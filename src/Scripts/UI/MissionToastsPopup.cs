/*
 * Shows a popup listing the user's current objectives, with a countdown to the daily expiration,
 * and closes it after five seconds. Open asks the objectives manager to start objectives for the
 * current time, rebuilds one item per progress entry, and marks the list as viewed. It then fills
 * the countdown and starts AutoDismiss, which closes the popup through UIManager. Update rewrites
 * the countdown every frame from the user stored by Open, so Open must run before the first
 * Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MissionToastsPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private Text dailyCooldownText;
    [SerializeField]
    private UIObjectivesItem toastPrefab;
    [SerializeField]
    private GameObject toastContainer;

    private User user;
    private List<UIObjectivesItem> objectives;

    public void Open(User _user)
    {
        user = _user;
        if(objectives == null)
        {
            objectives = new List<UIObjectivesItem>();
        }

        // Destroys the items from an earlier Open so that reopening does not stack duplicate rows.
        foreach (UIObjectivesItem uiTmp in objectives)
        {
            Destroy(uiTmp.gameObject);
        }
        objectives.Clear();

        user.ObjectivesProgressManager.TryStartObjectives(Epoch.Current(), true);
        List<ObjectiveProgress> objProgressList = user.ObjectivesProgressManager.Progresses;
        foreach (ObjectiveProgress objProgress in objProgressList)
        {
            var go = UIObjectivesItem.Instantiate(toastPrefab);
            go.Init(objProgress, this);
            go.gameObject.transform.SetParent(toastContainer.transform, false);
            objectives.Add(go);
        }
        user.ObjectivesProgressManager.OnObjectiveListViewed();
        // Called directly so the countdown has its text on the opening frame.
        Update();

        StartCoroutine(AutoDismiss());
    }

    public IEnumerator AutoDismiss()
    {
        yield return new WaitForSeconds(5);
        Close();
    }

    public void Update()
    {
        dailyCooldownText.text = UIObjectivesItem.formatTime(user.ObjectivesProgressManager.GetCurrentDailyExpiration() - Epoch.Current(), 3);
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }
}
