/*
 * Shows a read-only view of a club opened from search: a join area and the members grouped under
 * leader, officer and member headers. Initialize stores the user and details, then SetupPage
 * builds the list once, with a non-empty memberCells list serving as the built flag. OnJoinTapped
 * sends a join request and either moves to the user's new club or marks the request as sent.
 * OnBack destroys the page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuestClubPage : MonoBehaviour
{
	[SerializeField]
	private ClubInfoWidget clubInfo;

	[SerializeField]
	private GameObject leaderHeader;

	[SerializeField]
	private GameObject officerHeader;

	[SerializeField]
	private GameObject memberHeader;

	[SerializeField]
	private GameObject joinHeader;

	[SerializeField]
	private Text joinRequestText;

	[SerializeField]
	private Text joinAutoText;

	[SerializeField]
	private Button joinBtn;

	[SerializeField]
	private Text joinMainText;

	[SerializeField]
	private GameObject scrollContentLayer;

	[SerializeField]
	private GameObject joinCell;

	[SerializeField]
	private ClubMemberCell memberCellPrefab;

	private User user;

	private ClubDetails details;

	private List<ClubMemberCell> memberCells = new List<ClubMemberCell>();

	public void Initialize(User _user, ClubDetails clubDetails)
	{
		user = _user;
		details = clubDetails;
		SetupPage();
	}

	private void SetupPage()
	{
		// Once any member cell exists the list is already built, so repeat calls do nothing.
		if (memberCells.Count > 0)
		{
			return;
		}
		// A pending request disables joining at once, with the same text OnJoinTapped sets after a
		// request.
		bool flag = user.ClubManager.HasRequestForClub(details.ClubId);
		if (flag)
		{
			joinBtn.interactable = false;
			joinMainText.text = "Request to join already sent";
		}
		// Each hint text is shown only for its matching club type.
		joinRequestText.gameObject.SetActive(details.Type == ClubType.InviteOnly);
		joinAutoText.gameObject.SetActive(details.Type == ClubType.Open);
		List<ClubMember> members = details.Members;
		// Members are grouped by role in one pass, which also notes whether the user is already
		// listed; if so the join cell is hidden.
		Dictionary<ClubMembershipLevel, List<ClubMember>> dictionary = new Dictionary<ClubMembershipLevel, List<ClubMember>>();
		bool active = false;
		foreach (ClubMember item in members)
		{
			if (item.UserId == user.UserId)
			{
				active = true;
			}
			if (!dictionary.ContainsKey(item.Role))
			{
				dictionary[item.Role] = new List<ClubMember>
				{
					item
				};
			}
			else
			{
				dictionary[item.Role].Add(item);
			}
		}
		joinCell.SetActive(!active);
		leaderHeader.transform.SetSiblingIndex(0);
		ClubMemberCell clubMemberCell = UnityEngine.Object.Instantiate(memberCellPrefab);
		// The club must list a Leader, or this lookup throws KeyNotFoundException; only the first
		// leader gets a cell.
		clubMemberCell.Initialize(user, dictionary[ClubMembershipLevel.Leader][0], showAdminOptions: false);
		memberCells.Add(clubMemberCell);
		clubMemberCell.transform.SetParent(scrollContentLayer.transform, worldPositionStays: false);
		// Indexes count back from the end because childCount includes the cell just added. If the
		// layer starts with the three headers plus one final child, the leader cell goes to 5 - 4
		// = 1 under its header and the officer header to 2. Each officer cell then lands just
		// before the member header and final child, and each member cell just before the final
		// child.
		clubMemberCell.transform.SetSiblingIndex(scrollContentLayer.transform.childCount - 4);
		officerHeader.transform.SetSiblingIndex(scrollContentLayer.transform.childCount - 3);
		if (dictionary.ContainsKey(ClubMembershipLevel.Officer))
		{
			foreach (ClubMember item2 in dictionary[ClubMembershipLevel.Officer])
			{
				clubMemberCell = UnityEngine.Object.Instantiate(memberCellPrefab);
				clubMemberCell.Initialize(user, item2, showAdminOptions: false);
				memberCells.Add(clubMemberCell);
				clubMemberCell.transform.SetParent(scrollContentLayer.transform, worldPositionStays: false);
				clubMemberCell.transform.SetSiblingIndex(scrollContentLayer.transform.childCount - 3);
			}
		}
		memberHeader.transform.SetSiblingIndex(scrollContentLayer.transform.childCount - 2);
		if (dictionary.ContainsKey(ClubMembershipLevel.Member))
		{
			foreach (ClubMember item3 in dictionary[ClubMembershipLevel.Member])
			{
				clubMemberCell = UnityEngine.Object.Instantiate(memberCellPrefab);
				clubMemberCell.Initialize(user, item3, showAdminOptions: false);
				memberCells.Add(clubMemberCell);
				clubMemberCell.transform.SetParent(scrollContentLayer.transform, worldPositionStays: false);
				clubMemberCell.transform.SetSiblingIndex(scrollContentLayer.transform.childCount - 2);
			}
		}
	}

	public void OnJoinTapped()
	{
		UIManager.ShowSpinner();
		user.ClubManager.RequestJoinClub(details.ClubId, delegate(ClubRequestStatusCode result)
		{
			UIManager.CloseSpinner();
			// Only JoinedClubSuccess makes the user a member: the newest affiliated club becomes
			// active and MyClub opens. Any other status code is treated as a pending request and
			// joining is disabled.
			if (result == ClubRequestStatusCode.JoinedClubSuccess)
			{
				UIManager.Instance.OpenInformationPopup("Join Success!", result.ToString(), false);
				UIManager.Instance.DoIfActive(delegate(ClubPage page)
				{
					user.ClubManager.CurrentActiveClubIndex = user.ClubManager.GetUserAffiliatedClubs().Count - 1;
					page.OnGetClubsSuccess();
					page.SwitchTabs(ClubPage.ClubTabs.MyClub);
				});
			}
			else
			{
				user.ClubManager.SoftRefresh();
				UIManager.Instance.OpenInformationPopup("Request Sent!", result.ToString(), false);
				joinBtn.interactable = false;
				joinMainText.text = "Request to join already sent";
			}
		}, delegate(string result)
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Request Failed!", result, true);
		});
	}

	public void OnBack()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
