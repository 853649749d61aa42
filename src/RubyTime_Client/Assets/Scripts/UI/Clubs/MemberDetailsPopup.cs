/*
 * Popup showing one club member with the admin actions the viewer may take. Initialize stores the
 * ids and picks which buttons appear from the viewer's role and the member's. Each action shows a
 * spinner and calls the club manager with clubId and the member's id. On success it reports the
 * change, returns the club page to its MyClub tab and closes the popup through UIManager; a
 * failure keeps the popup open and shows the returned message.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MemberDetailsPopup : MonoBehaviour
{
	[SerializeField]
	private Text nameField;

	[SerializeField]
	private Button leaderBtn;

	[SerializeField]
	private Button promoteBtn;

	[SerializeField]
	private Button demoteBtn;

	[SerializeField]
	private Button kickBtn;

	[SerializeField]
	private Button leaveBtn;

	private string detailsUserId;

	private string clubId;

	private User user;

	public void Initialize(User _user, string _clubId, ClubMembershipLevel userRole, ClubMember member)
	{
		user = _user;
		clubId = _clubId;
		detailsUserId = member.UserId;
		nameField.text = member.UserName;
		// flag means the member shown is the viewer; flag2 means the viewer is a Leader or
		// Officer.
		bool flag = user.UserId == detailsUserId;
		bool flag2 = userRole == ClubMembershipLevel.Leader || userRole == ClubMembershipLevel.Officer;
		// Leader transfer shows for any Leader viewer, promote only for plain Members and demote
		// only for Officers. Kick shows for anyone except the viewer and the Leader, and leave
		// only on the viewer's own entry. E.g. an Officer viewing another Officer sees demote and
		// kick.
		leaderBtn.gameObject.SetActive(userRole == ClubMembershipLevel.Leader);
		promoteBtn.gameObject.SetActive(flag2 && member.Role == ClubMembershipLevel.Member);
		demoteBtn.gameObject.SetActive(flag2 && member.Role == ClubMembershipLevel.Officer);
		kickBtn.gameObject.SetActive(!flag && flag2 && member.Role != ClubMembershipLevel.Leader);
		leaveBtn.gameObject.SetActive(flag);
	}

	public void OnMakeLeader()
	{
		UIManager.ShowSpinner();
		user.ClubManager.AppointLeader(clubId, detailsUserId, delegate
		{
			UIManager.CloseSpinner();
			// The name comes from the popup's text field, which Initialize filled from the member.
			UIManager.Instance.OpenInformationPopup("Success!", nameField.text + " is now the new club leader!", false);
			UIManager.Instance.DoIfActive(delegate(ClubPage page)
			{
				page.SwitchTabs(ClubPage.ClubTabs.MyClub);
			});
			OnClose();
		}, delegate(string results)
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Failed!", results, true);
		});
	}

	public void OnPromote()
	{
		UIManager.ShowSpinner();
		user.ClubManager.PromoteUser(clubId, detailsUserId, delegate
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Success!", nameField.text + " is now an officer in the club !", false);
			UIManager.Instance.DoIfActive(delegate(ClubPage page)
			{
				page.SwitchTabs(ClubPage.ClubTabs.MyClub);
			});
			OnClose();
		}, delegate(string results)
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Failed!", results, true);
		});
	}

	public void OnDemote()
	{
		UIManager.ShowSpinner();
		user.ClubManager.DemoteUser(clubId, detailsUserId, delegate
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Success!", nameField.text + " no longer a club officer!", false);
			UIManager.Instance.DoIfActive(delegate(ClubPage page)
			{
				page.SwitchTabs(ClubPage.ClubTabs.MyClub);
			});
			OnClose();
		}, delegate(string results)
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Failed!", results, true);
		});
	}

	public void OnKick()
	{
		UIManager.ShowSpinner();
		user.ClubManager.KickUser(clubId, detailsUserId, delegate
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Success!", nameField.text + " is no longer in the club!", false);
			UIManager.Instance.DoIfActive(delegate(ClubPage page)
			{
				page.SwitchTabs(ClubPage.ClubTabs.MyClub);
			});
			OnClose();
		}, delegate(string results)
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Failed!", results, true);
		});
	}

	public void OnLeave()
	{
		UIManager.ShowSpinner();
		user.ClubManager.LeaveClub(clubId, delegate
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Success!", "You have left this club", false);
			UIManager.Instance.DoIfActive(delegate(ClubPage page)
			{
				// The club list is refreshed first, so the count below reflects the club just
				// left; MyClub is opened only if the user still has a club.
				page.OnGetClubsSuccess();
				if (user.ClubManager.GetUserAffiliatedClubs().Count != 0)
				{
					page.SwitchTabs(ClubPage.ClubTabs.MyClub);
				}
			});
			OnClose();
		}, delegate(string results)
		{
			UIManager.CloseSpinner();
			UIManager.Instance.OpenInformationPopup("Failed!", results, true);
		});
	}

	public void OnClose()
	{
		// The popup is closed through UIManager, whereas the page classes destroy their own game
		// objects.
		UIManager.Instance.Close(this);
	}
}
