/*
 * Shows the user's active club. Initialize loads the affiliated clubs, and UpdateSelectedClubIndex
 * records the chosen club, destroys the old member cells and rebuilds them with SetupPage.
 * SetupPage groups members by role and slots one cell per member between the role headers in the
 * scroll content. Each cell gets a member popup and a PlayGame action. Other handlers open the
 * edit and requests pages as children of this page and send invites. Each network call shows the
 * spinner and closes it on every reply path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class MyClubsPage : MonoBehaviour
{
    [SerializeField]
    private ActiveClubWidget activeClubWidget;
    [SerializeField]
    private ClubInfoWidget clubInfo;
    [SerializeField]
    private GameObject leaderHeader;
    [SerializeField]
    private GameObject officerHeader;
    [SerializeField]
    private GameObject memberHeader;
    [SerializeField]
    private GameObject requestsHeader;
    [SerializeField]
    private GameObject inviteHeader;
    [SerializeField]
    private InputField inviteText;
    [SerializeField]
    private Button inviteBtn;
    [SerializeField]
    private GameObject clubDetailsView;
    [SerializeField]
    private GameObject scrollContentLayer;
    [SerializeField]
    private ClubMemberCell memberCellPrefab;
    [SerializeField]
    private ClubRequestsPage requestPagePrefab;
    [SerializeField]
    private CreateEditClubPage editPagePrefab;
    [SerializeField]
    private GameObject ClubBadge;
    [SerializeField]
    private Text ClubBadgeCount;

    private User user;
    private List<ClubDetails> userClubs;
    /// <summary>
    /// Index into userClubs. It is also written to ClubManager.CurrentActiveClubIndex, so both
    /// always hold the same choice.
    /// </summary>
    private int activeClubIndex;

    /// <summary>
    /// Holds the cells SetupPage created. While this list is non-empty, SetupPage does nothing, so
    /// CleanupContent must empty it before a rebuild.
    /// </summary>
    private List<ClubMemberCell> memberCells = new List<ClubMemberCell>();

    public void Initialize(User _user)
    {
        user = _user;
        userClubs = user.ClubManager.GetUserAffiliatedClubs();
        activeClubIndex = user.ClubManager.CurrentActiveClubIndex;
        // With no clubs the page is not built; an active ClubPage gets OnGetClubsSuccess instead.
        if (userClubs.Count == 0)
        {
            UIManager.Instance.DoIfActive<ClubPage>((page) =>
            {
                page.OnGetClubsSuccess();
            });
            return;
        }
        // The switcher only appears for two or more clubs. Club info and the details view move
        // down by the widget's height, e.g. a 100-unit widget moves clubInfo down 100 and lowers
        // the view's top edge by 100.
        if (userClubs.Count > 1)
        {
            activeClubWidget.Initialize(this, userClubs, activeClubIndex);
            activeClubWidget.gameObject.SetActive(true);
            float toLower = activeClubWidget.GetComponent<RectTransform>().sizeDelta.y;
            clubInfo.transform.localPosition += new Vector3(0, -toLower, 0);
            clubDetailsView.GetComponent<RectTransform>().offsetMax += new Vector2(0, -toLower);
        }
        else
        {
            activeClubWidget.gameObject.SetActive(false);
        }
        clubInfo.SetButtonAction(() => { OnClubDetailsTapped(); });
        UpdateSelectedClubIndex(activeClubIndex);
    }

    private void SetupPage()
    {
        // Prevents a second set of cells from being added; UpdateSelectedClubIndex clears the list
        // before calling this.
        if (this.memberCells.Count > 0) {
            return;
        }
        ClubDetails currentClubDetails                                 = this.userClubs[this.activeClubIndex];
        ClubMembershipLevel                            memberStatus    = currentClubDetails.GetMemberRoleById(this.user.UserId);
        // Leaders and officers see the requests and invite sections, and every cell gets this
        // admin flag.
        bool                                           isAdmin         = memberStatus    == ClubMembershipLevel.Leader    || memberStatus == ClubMembershipLevel.Officer;
        bool                                           isClubMember    = memberStatus   != ClubMembershipLevel.NotAMember;
        this.requestsHeader.gameObject.SetActive(isAdmin);
this.inviteHeader.gameObject.SetActive(isAdmin);
        List<ClubMember>                                clubMembers     = currentClubDetails.Members;
        // Groups members by role, keeping their order in Members. A role with nobody in it gets no
        // key, which is why officers and members are checked with ContainsKey.
        Dictionary<ClubMembershipLevel, List<ClubMember>> membersByRole = new Dictionary<ClubMembershipLevel, List<ClubMember>>();
        foreach (ClubMember member in clubMembers)
        {
            if (!membersByRole.ContainsKey(member.Role))
            {
                membersByRole[member.Role] = new List<ClubMember>()
                {
                    member
                };
            }
            else
            {
                membersByRole[member.Role].Add(member);
            }
        }
        // The first leader in the grouping gets the top cell, and its popup and play actions use
        // that same member.
        ClubMemberCell cell = Instantiate(this.memberCellPrefab);
        cell.Initialize(this.user, membersByRole[ClubMembershipLevel.Leader][0], isAdmin);
        cell.AdminAction = new Action(() =>
        {
            MemberDetailsPopup popup = UIManager.Instance.ShowPopup(MenuPopups.ClubMemberPopup).GetComponent<MemberDetailsPopup>();
            popup.Initialize(user, currentClubDetails.ClubId, memberStatus, membersByRole[ClubMembershipLevel.Leader][0]);
        });
        cell.PlayAction = new Action(() =>
        {
            PlayGame(membersByRole[ClubMembershipLevel.Leader][0].UserId);
        });
        this.memberCells.Add(cell);
        cell.transform.SetParent(this.scrollContentLayer.transform, false);
        // Each cell is placed a fixed distance from the end so that the trailing items stay behind
        // it. At childCount minus 4 the leader cell keeps three siblings after it, e.g. with 7
        // children it goes to index 3. The officer header is then given that same index.
        cell.transform.SetSiblingIndex(this.scrollContentLayer.transform.childCount - 4);
        this.officerHeader.transform.SetSiblingIndex(this.scrollContentLayer.transform.childCount - 4);
        if (membersByRole.ContainsKey(ClubMembershipLevel.Officer)) {
            foreach (ClubMember member in membersByRole[ClubMembershipLevel.Officer])
            {
                ClubMemberCell officerCell = Instantiate(this.memberCellPrefab);
                officerCell.Initialize(this.user, member, isAdmin);
                // Each closure captures its own loop member, so a cell's popup and play actions
                // act on that cell's member.
                officerCell.AdminAction = new Action(() =>
                {
                    MemberDetailsPopup popup = UIManager.Instance.ShowPopup(MenuPopups.ClubMemberPopup).GetComponent<MemberDetailsPopup>();
                    popup.Initialize(user, currentClubDetails.ClubId, memberStatus, member);
                });
                officerCell.PlayAction = new Action(() =>
                {
                    PlayGame(member.UserId);
                });
                this.memberCells.Add(officerCell);
                officerCell.transform.SetParent(this.scrollContentLayer.transform, false);
                // Officer cells keep two siblings after them; e.g. with 9 children after
                // parenting, the cell moves to index 6.
                officerCell.transform.SetSiblingIndex(this.scrollContentLayer.transform.childCount - 3);
            }
        }
        // The member header keeps two siblings after it, so member cells inserted at childCount
        // minus 2 land below it.
        this.memberHeader.transform.SetSiblingIndex(this.scrollContentLayer.transform.childCount - 3);
        if (membersByRole.ContainsKey(ClubMembershipLevel.Member)) {
            foreach (ClubMember member in membersByRole[ClubMembershipLevel.Member])
            {
                ClubMemberCell memberCell = Instantiate(this.memberCellPrefab);
                memberCell.Initialize(this.user, member, isAdmin);
                memberCell.AdminAction = new Action(() =>
                {
                    MemberDetailsPopup popup = UIManager.Instance.ShowPopup(MenuPopups.ClubMemberPopup).GetComponent<MemberDetailsPopup>();
                    popup.Initialize(user, currentClubDetails.ClubId, memberStatus, member);
                });
                memberCell.PlayAction = new Action(() =>
                {
                    PlayGame(member.UserId);
                });
                this.memberCells.Add(memberCell);
                memberCell.transform.SetParent(this.scrollContentLayer.transform, false);
                memberCell.transform.SetSiblingIndex(this.scrollContentLayer.transform.childCount - 2);
            }
        }
        // The requests header takes the second-to-last slot and the invite header the last, so
        // both admin sections end the list.
        this.requestsHeader.transform.SetSiblingIndex(this.scrollContentLayer.transform.childCount - 2);
        this.inviteHeader.transform.SetSiblingIndex(this.scrollContentLayer.transform.childCount - 1);

        //Update Club Button Badge
        int actionsPendingCount = 0;
        // Counts pending officer actions for the active club through GameManager's current user.
        // At zero the badge is hidden, but its text is still set.
        actionsPendingCount = GameManager.Instance.userData.User.ClubManager.GetPendingOfficerActionsForClub(userClubs[activeClubIndex].ClubId);
        if (ClubBadge != null)
        {
            ClubBadge.SetActive(actionsPendingCount > 0);
        }
        if (ClubBadgeCount != null)
        {
            ClubBadgeCount.text = actionsPendingCount.ToString();
        }
    }

    /// <summary>
    /// Destroys only the cells this page created; the headers stay in the content.
    /// </summary>
    public void CleanupContent()
    {
        foreach (ClubMemberCell memberCell in this.memberCells)
        {
            Destroy(memberCell.gameObject);
        }
        this.memberCells.Clear();
    }

    public void UpdateSelectedClubIndex(int index)
    {
        // The index is stored on ClubManager before the rebuild, so code reading
        // CurrentActiveClubIndex sees the club now shown.
        this.user.ClubManager.CurrentActiveClubIndex = index;
        this.activeClubIndex = index;
        this.clubInfo.Initialize(this.user, this.userClubs[this.activeClubIndex]);
        this.CleanupContent();
        this.SetupPage();
    }

    public void OnClubDetailsTapped()
    {
        CreateEditClubPage newPage = Instantiate(editPagePrefab);
        newPage.Initialize(user, userClubs[activeClubIndex]);
        newPage.transform.SetParent(transform, false);
        // Made the last child so it draws over this page.
        newPage.transform.SetSiblingIndex(transform.childCount - 1);
    }

    public void OnRequestsTapped()
    {
        ClubRequestsPage newPage = Instantiate(requestPagePrefab);
        newPage.Initialize(user, userClubs[activeClubIndex].ClubId);
        newPage.transform.SetParent(transform, false);
    }

    public void OnInviteTextChanged(string text)
    {
        inviteBtn.interactable = text.Length > 0;
    }

    public void OnInviteSent()
    {
        // The name is lowercased before the lookup, and an empty field sends nothing.
        string username = inviteText.text.ToLower();
        if (!string.IsNullOrEmpty(username))
        {
            UIManager.ShowSpinner();
            GameManager.Instance.saveStateManager.GetUserProfileByName(username, (string _reponse) => {
                // A null profile from a successful lookup means no such user exists; the spinner
                // still closes on this path.
                if(_reponse == null)
                {
                    UIManager.CloseSpinner();
                    UIManager.Instance.OpenInformationPopup("Invite Failed!", "No user with that name!", true);
                    return;
                }
                WordsUser lobbyPlayer = new WordsUser(_reponse);
                // Sends the invite to the active club using the id from the fetched profile. On
                // success, ClubManager refreshes before the confirmation names the invited user.
                user.ClubManager.SendClubInvite(userClubs[activeClubIndex].ClubId, lobbyPlayer.userId, () =>
                {
                    user.ClubManager.SoftRefresh();
                    UIManager.CloseSpinner();
                    UIManager.Instance.OpenInformationPopup("Invite Sent!", string.Format("You have invited {0} to your club!", lobbyPlayer.userName), false);
                },
                (result) =>
                {
                    UIManager.CloseSpinner();
                    UIManager.Instance.OpenInformationPopup("Invite Failed!", result, true);
                });
            }, (_reponse) => {
                // When the lookup itself fails, the returned text becomes the failure message.
                UIManager.CloseSpinner();
                UIManager.Instance.OpenInformationPopup("Invite Failed!", _reponse, true);
            });
        }
    }

    /// <summary>
    /// Fetches the member's profile by id. A non-empty reply is passed to the event manager as a
    /// club-member game and opens the lobby page. An empty reply or a failure only closes the
    /// spinner.
    /// </summary>
    private void PlayGame(string userId)
    {
        UIManager.ShowSpinner();
        GameManager.Instance.saveStateManager.GetUserProfileById(userId,
            //Success
            (_response) =>
            {
                UIManager.CloseSpinner();
                if (!string.IsNullOrEmpty(_response))
                {
                    WordsUser lobbyPlayer = new WordsUser(userId, _response);
                    GameManager.Instance.eventManager.OnLobbyPlayerChecked(lobbyPlayer, GameStartMode.ClubMember);
                    UIManager.Instance.ShowPage(MenuPages.LobbyPage, false);
                }
            },
            
            //Failure
            (_response) =>
            {
                UIManager.CloseSpinner();
            });
    }
}
