/*
 * Runs the campaign map menu page. Show reads the active campaign and its progress from the user's
 * data, spawns that campaign's map prefab into the container, and fills in the header and the
 * challenger progress bar. It also subscribes to node-unlock events, which Hide removes. When the
 * page transition ends, it either plays a one-time intro pan that reveals treasure chests and then
 * saves the user, or opens a chest waiting at the current node. OnNodeTapped routes a node index
 * by its progress state to resuming a game or to a popup, while the input scrim blocks touches
 * during scripted animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CampaignPage : MenuPage {
	[SerializeField] private Text title;
	[SerializeField] private Text expirationText;
	[SerializeField] private Text coinCount;
	[SerializeField] private Image bannerImage;
	[SerializeField] private ProgressBarController progressBar;
	[SerializeField] private Text progressText;

	[SerializeField] private GameObject mapContainer;
	[SerializeField] private ScrollRect scrollView;
	[SerializeField] private GameObject inputScrim;

	private CampaignMap map;
	private CampaignProgress progress;
	public CampaignConfig campaign { get; private set; }

	public override void Show() {
		// The scrim stays on until OnTransitionInIsFinished turns it off.
		inputScrim.SetActive(true);

		GameManager.Instance.eventManager.OnCampaignNodeUnlocked += OnCampaignNodeUnlocked;

		CampaignProgressManager campaignManager = GameManager.Instance.userData.User.campaignProgress;
		this.campaign = campaignManager.ActiveCampaign;

		// Without an active campaign the page returns to the main page and leaves map and progress
		// unset.
		if(campaign == null) {
			BLLogger.LogError("Opened campaign page when no campaign was active!");
			UIManager.Instance.ShowPage(MenuPages.MainPage, false);
			return;
		}

		title.text = campaign.campaignName;
		bannerImage.sprite = campaign.BannerImage;
		this.progress = campaignManager.GetProgressForCampaign(campaign.campaignId);

		var mapPrefab = Resources.Load<GameObject>(campaign.mapPrefab);
		map = Instantiate(mapPrefab).GetComponent<CampaignMap>();
		map.Init(this);
		map.transform.SetParent(mapContainer.transform, false);

		// Only CampaignLevelNode entries count as challengers, and one counts as done when its
		// index is below ProgressNodeIndex. For example, nodes [level, treasure, level, level]
		// with ProgressNodeIndex 3 give 2 done of 3, a bar of about 0.667 and the text "2/3".
		int totalChallengers = 0;
		int doneChallengers = 0;
		int curNodeIndex = progress.ProgressNodeIndex;
		for(int i = 0; i < campaign.nodes.Count; i++) {
			CampaignLevelNode node = campaign.nodes[i] as CampaignLevelNode;
			if(node != null) {
				totalChallengers++;

				if(i < curNodeIndex) {
					doneChallengers++;
				}
			}
		}
		// If the campaign has no level nodes, this divides 0f by 0f.
		progressBar.percent = (float)doneChallengers / (float)totalChallengers;
		progressText.text = doneChallengers.ToString() + "/" + totalChallengers.ToString() + " Challengers Defeated";

		// Track Analytics
		AnalyticsManager.Instance.TrackSoloMapOpened(GameManager.Instance.userData.User, campaign);

		UIManager.Instance.UpdateCurrencies();

		// On repeat visits the scroll snaps to the current node through a zero-delay scheduled
		// callback rather than immediately; first visits get the intro pan instead.
		if(progress.HasSeenInitialAnim) {
			UIManager.Instance.ScheduleCallback(0, () => {
				SnapToIndex(progress.ProgressNodeIndex);
			});

			User user = GameManager.Instance.userData.User;
			// The games FTUE flow starts only while a node cooldown remains and the user has not
			// completed that FTUE.
			if(progress.NodeCooldownTimeLeft > 0 && !user.HasCompletedGamesFtue) {
				// Time left starts games FTUE flow
				MainPage.DoStartGamesFTUEFlow();
			}
		}
	}

	public override void OnTransitionInIsFinished() {
		base.OnTransitionInIsFinished();
		inputScrim.SetActive(false);

		if(!progress.HasSeenInitialAnim) {
			StartCoroutine(DoIntroAnimation());
		} else {
			// A treasure node that is current and still Available has its chest opened on arrival.
			CampaignNode node = campaign.nodes[progress.ProgressNodeIndex];
			if(node is CampaignTreasureNode && progress.ProgressNodeState == CampaignProgress.NodeState.Available) {
				StartCoroutine(ShowChestReveal(progress.ProgressNodeIndex));
			}
		}
	}

	public override void Hide() {
		base.Hide();
		GameManager.Instance.eventManager.OnCampaignNodeUnlocked -= OnCampaignNodeUnlocked;
	}

	/// <summary>
	/// Unlocks are forwarded only once Show has created a map.
	/// </summary>
	void OnCampaignNodeUnlocked(int index) {
		if(map != null) {
			map.OnNodeUnlocked(index);
		}
	}

	public void OnBackButton() {
		AnalyticsManager.Instance.TrackSoloMapBackButtonTapped(GameManager.Instance.userData.User, campaign);
		UIManager.Instance.ShowPage(MenuPages.MainPage, false);
	}

	public void OnDebugWipe() {
		
	}

	public void OnDebugSkip() {
		
	}

	public void OnInfoButton() {
		UIManager.Instance.ShowPopup(MenuPopups.CampaignInfoPopup);
	}

	public void OnCoinButton() {
		IapsPage iapsPage = UIManager.Instance.ShowPopup(MenuPopups.IapPopup).GetComponent<IapsPage>();
		iapsPage.Show(1);
	}

	public void OnNodeTapped(int index) {
		// Taps on nodes that are not CampaignLevelNode are ignored.
		CampaignLevelNode node = campaign.nodes[index] as CampaignLevelNode;
		if(node == null) {
			return;
		}

		if(progress.GetStateForNodeIndex(index) == CampaignProgress.NodeState.Available) {
			// An in-progress game resumes only when it belongs to the tapped node; otherwise the
			// level select popup opens.
			if(progress.InProgressGameId != null && progress.ProgressNodeIndex == index) {
				GameManager.Instance.stateMachine.ChangeState(GameStates.Solo, new Dictionary<string, object> {
					{ "gameId", progress.InProgressGameId }
				});
			} else {
				GameObject popup = UIManager.Instance.ShowPopup(MenuPopups.CampaignLevelSelectPopup);
				popup.GetComponent<CampaignLevelPopup>().Show(node, campaign);
			}
		} else if(progress.GetStateForNodeIndex(index) == CampaignProgress.NodeState.TimeLocked) {
			GameObject popup = UIManager.Instance.ShowPopup(MenuPopups.CampaignTimerSkipPopup);
			popup.GetComponent<CampaignTimerSkipPopup>().Show(progress);
		} else if(progress.GetStateForNodeIndex(index) == CampaignProgress.NodeState.Unavailable) {
			UIManager.Instance.OpenInformationPopup("Level Unavailable!", "Keep playing and winning levels to unlock this level.", false);
		} else {
			UIManager.Instance.OpenInformationPopup("Level Complete!", "You already beat this level.", false);
		}
	}

	public void Update() {
		var campaignProgressManager = GameManager.Instance.userData.User.campaignProgress;
		// This runs every frame and may clear the active campaign, so the null check must come
		// after it.
		campaignProgressManager.CheckForExpiringCampaign();

		if( campaignProgressManager.ActiveCampaign == null ) {
			return;
		}

		int timeLeft = campaignProgressManager.ActiveProgress.CampaignTimeLeft;
		// int.MaxValue marks a campaign with no expiry, so the countdown is hidden.
		if(timeLeft == int.MaxValue) {
			expirationText.gameObject.SetActive(false);
		} else {
			expirationText.gameObject.SetActive(true);
			expirationText.text = "Expires in " + UIObjectivesItem.formatTime(timeLeft, 3);
		}
	}

	IEnumerator ShowChestReveal(int index) {
		inputScrim.SetActive(true);
		// Waits one second, with input blocked, before the chest opens.
		yield return new WaitForSeconds(1);
		yield return StartCoroutine(map.OpenTreasure(index));
		inputScrim.SetActive(false);
	}

	IEnumerator DoIntroAnimation() {
		inputScrim.SetActive(true);
		// Pans to node 0 over 4.25 seconds after a 2-second delay. The intro is marked seen and
		// the user saved only after the pan completes.
		yield return StartCoroutine(PanToIndexAndRevealTreasure(0, 4.25f, 2f));
		inputScrim.SetActive(false);
		progress.MarkIntroSeen();
		GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => { });
	}

	/// <summary>
	/// Returns the vertical normalized scroll that places the node at fraction yAnchor of the view
	/// height, clamped to 0..1 by InverseLerp. For example, with map height 2000, view height 500
	/// and anchor 0.5, min is -1750 and max is -250, so a node at y -1000 gives 0.5.
	/// </summary>
	float GetNormalizedScrollValueForNodeAtYAnchor(int index, float yAnchor) {
		Vector3 pos = map.nodeLocations[index].transform.localPosition;
		float mapHeight = mapContainer.GetComponent<RectTransform>().rect.height;
		float viewHeight = scrollView.GetComponent<RectTransform>().rect.height;
		float min = -(mapHeight - viewHeight * yAnchor);
		float max = -viewHeight * (1 - yAnchor);
		return Mathf.InverseLerp(min, max, pos.y);
	}

	public void SnapToIndex(int index) {
		// Out-of-range indices leave the scroll unchanged.
		if(index < 0 || index >= map.nodeLocations.Count) {
			return;
		}

		float startScroll = GetNormalizedScrollValueForNodeAtYAnchor(index, 0.5f);
		scrollView.normalizedPosition = new Vector2(0.5f, startScroll);
	}

	public IEnumerator PanToIndexAndRevealTreasure(int index, float time, float initialDelay) {
		if(index >= 0 && index < map.nodeLocations.Count) {
			float endScroll = GetNormalizedScrollValueForNodeAtYAnchor(index, 0.5f);
			float startScroll = scrollView.normalizedPosition.y;
			float scrollDelta = endScroll - startScroll;

			var treasureIndicesAndScrollValues = new List<System.Tuple<int, float>>();
			for(int i = 0; i < progress.Config.nodes.Count; i++) {
				CampaignTreasureNode treasureNode = progress.Config.nodes[i] as CampaignTreasureNode;
				if(treasureNode != null) {
					// Treasures use a 0.3 anchor, so each one is revealed when it reaches that
					// point in the view during the pan.
					float treasurePos = GetNormalizedScrollValueForNodeAtYAnchor(i, 0.3f);
					treasureIndicesAndScrollValues.Add(new System.Tuple<int, float>(i, treasurePos));
				}
			}

			// Treasures already at or above the starting scroll value are revealed before the pan.
			// The loop runs backwards so removals do not skip entries.
			for(int i = treasureIndicesAndScrollValues.Count - 1; i >= 0; i--) {
				if(treasureIndicesAndScrollValues[i].Item2 >= startScroll) {
					map.RevealTreasure(treasureIndicesAndScrollValues[i].Item1);
					treasureIndicesAndScrollValues.Remove(treasureIndicesAndScrollValues[i]);
				}
			}

			yield return new WaitForSeconds(initialDelay);

			float timer = 0;
			while(timer < time) {
				// The scroll moves linearly from start to end as timer goes from 0 to time.
				float yScroll = startScroll + scrollDelta * (timer / time);
				scrollView.normalizedPosition = new Vector2(0.5f, yScroll);

				// At most one treasure is revealed per frame. The break is needed because removing
				// from the list inside foreach would break the enumeration.
				foreach(System.Tuple<int, float> indexAndPos in treasureIndicesAndScrollValues) {
					if(indexAndPos.Item2 > yScroll) {
						map.RevealTreasure(indexAndPos.Item1);
						treasureIndicesAndScrollValues.Remove(indexAndPos);
						break;
					}
				}

				yield return new WaitForEndOfFrame();
				timer += UIUtils.DeltaTime();
			}
			// The scroll is set to the exact end, since the timed loop usually stops just short of
			// it.
			scrollView.normalizedPosition = new Vector2(0.5f, endScroll);
		}
	}
}
