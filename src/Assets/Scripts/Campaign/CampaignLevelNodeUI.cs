using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CampaignLevelNodeUI : MonoBehaviour
{
    [SerializeField] private GameObject availableRoot;
    [SerializeField] private GameObject unavailableRoot;
    [SerializeField] private GameObject completedRoot;
    [SerializeField] private GameObject pingImage;
    [SerializeField] private Text availableText;
    [SerializeField] private Text unavailableText;
    [SerializeField] private Text completedText;
    [SerializeField] private GameObject timerWidget;
    [SerializeField] private Text timerText;
    [SerializeField] private Animator animator;
    
    public Action<int> tapAction;

    private int index;
    private CampaignProgress progress;

    public void Init(int nodeIndex, int levelNumber, CampaignProgress campaignProgress) {
        availableText.text = levelNumber.ToString();
        unavailableText.text = levelNumber.ToString();
        completedText.text = levelNumber.ToString();
        index = nodeIndex;
        progress = campaignProgress;
        Refresh();
    }

    public void Refresh() {
        var nodeState = progress.GetStateForNodeIndex(index);
        if (nodeState == CampaignProgress.NodeState.Unavailable) {
            SetupUnavailable();
        }
        else if (nodeState == CampaignProgress.NodeState.TimeLocked) {
            SetupTimeLocked();
        }
        else {
            if (index == progress.ProgressNodeIndex) {
                SetupAvailable();
            }
            else {
                SetupComplete();
            }
        }
    }

    public void SetAnimated(bool isAnimated) {
        pingImage.SetActive(isAnimated);
        animator.enabled = isAnimated;
    }

    public void SetupAvailable() {
        availableRoot.SetActive(true);
        unavailableRoot.SetActive(false);
        timerWidget.SetActive(false);
        completedRoot.SetActive(false);
        SetAnimated(true);
    }

    public void SetupComplete() {
        availableRoot.SetActive(true);
        unavailableRoot.SetActive(false);
        timerWidget.SetActive(false);
        completedRoot.SetActive(true);
        SetAnimated(false);
    }

    public void SetupUnavailable() {
        availableRoot.SetActive(false);
        unavailableRoot.SetActive(true);
        timerWidget.SetActive(false);
        completedRoot.SetActive(false);
        SetAnimated(false);
    }

    public void SetupTimeLocked() {
        availableRoot.SetActive(true);
        unavailableRoot.SetActive(false);
        timerWidget.SetActive(true);
        completedRoot.SetActive(false);
        SetAnimated(false);
        StartCoroutine("UpdateTimer");
    }

    private IEnumerator UpdateTimer() {
        while (true) {
            var timeLeft = progress.NodeCooldownTimeLeft;
            timerText.text = UIObjectivesItem.formatTime(timeLeft, 3);
            yield return new WaitForEndOfFrame();
            if (progress.NodeCooldownTimeLeft <= 0) {
                SetupAvailable();
                break;
            }
        }
    }

    public void OnTap() {
        var node = progress.Config.nodes[index] as CampaignLevelNode;
        AnalyticsManager.Instance.TrackSoloMapNodeTapped(GameManager.Instance.userData.User, progress.Config, node);
        tapAction?.Invoke(index);
    }
}
