/*
 * Shows one of three visual states for a campaign treasure node: intro, unclaimed or claimed, with
 * exactly one root active at a time. Refresh shows the intro until progress reports the initial
 * animation as seen, then unclaimed until the node is Complete, then claimed. RevealForIntro plays
 * the reveal and switches to unclaimed once the animator is back in the idle state. OnOpenTreasure
 * opens the chest reveal popup for this node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CampaignTreasureNodeUI : MonoBehaviour {
	[SerializeField] private GameObject claimedRoot;
	[SerializeField] private GameObject unclaimedRoot;
	[SerializeField] private GameObject introRoot;
	[SerializeField] private Animator introAnimator;
	[SerializeField] private string introIdleName;

	private int index;
	private CampaignProgress progress;

	/// <summary>
	/// Must be called before Refresh, which reads both fields.
	/// </summary>
	public void Init(int nodeIndex, CampaignProgress campaignProgress) {
		index = nodeIndex;
		progress = campaignProgress;
		Refresh();
	}

	public void Refresh() {
		if(!progress.HasSeenInitialAnim) {
			SetupIntro();
		} else if(progress.GetStateForNodeIndex(index) != CampaignProgress.NodeState.Complete) {
			SetupUnclaimed();
		} else {
			SetupClaimed();
		}
	}

	public void SetupIntro() {
		introRoot.SetActive(true);
		claimedRoot.SetActive(false);
		unclaimedRoot.SetActive(false);
	}

	public void SetupUnclaimed() {
		introRoot.SetActive(false);
		claimedRoot.SetActive(false);
		unclaimedRoot.SetActive(true);
	}

	public void SetupClaimed() {
		introRoot.SetActive(false);
		claimedRoot.SetActive(true);
		unclaimedRoot.SetActive(false);
	}

	public void OnTap() {
	}

	public void RevealForIntro() {
		if(introAnimator != null) {
			introAnimator.SetTrigger("Reveal");
			StartCoroutine(WaitForIntroAnimComplete());
		}
	}

	IEnumerator WaitForIntroAnimComplete() {
		// Waits a frame first so the Reveal trigger can move the animator out of the idle state
		// before polling starts.
		yield return new WaitForEndOfFrame();
		while(!introAnimator.GetCurrentAnimatorStateInfo(0).IsName(introIdleName)) {
			yield return new WaitForEndOfFrame();
		}
		SetupUnclaimed();
	}

	public IEnumerator OnOpenTreasure() {
		yield return null;

		GameObject popup = UIManager.Instance.ShowPopup(MenuPopups.CampaignChestReveal);
		popup.GetComponent<CampaignChestRevealPopup>().Show(progress.Config.nodes[index] as CampaignTreasureNode, progress);
	}
}
