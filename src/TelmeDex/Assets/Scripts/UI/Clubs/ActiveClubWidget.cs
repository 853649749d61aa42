/*
 * Shows the selected club's name, with next and previous buttons that cycle through a club list,
 * plus a badge count. It is initialized from either a clubs page or a club chat page, and after
 * each step it reports the new index to whichever page it holds. On the clubs page the badge
 * counts pending officer actions in other clubs; otherwise it counts unread messages across all
 * clubs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ActiveClubWidget : MonoBehaviour
{
  [SerializeField]
  private Text clubName;
  [SerializeField]
  private Button nextClubBtn;
  [SerializeField]
  private Button prevClubBtn;

  [SerializeField]
  private GameObject ClubBadge;
  [SerializeField]
  private Text ClubBadgeCount;

  private MyClubsPage clubPage;
  private ClubChatPage chatPage;

  private int curClubIndex;
  private List<ClubDetails> clubList;

  public void Initialize(MyClubsPage page, List<ClubDetails> clubs, int activeClub)
  {
    clubList = clubs;
    curClubIndex = activeClub;
    clubPage = page;

    // The arrows are hidden when there is only one club, since cycling would stay on it.
    bool shouldDisplayBtns = clubs.Count > 1;
    nextClubBtn.gameObject.SetActive(shouldDisplayBtns);
    prevClubBtn.gameObject.SetActive(shouldDisplayBtns);

    UpdateUI();
  }

  public void Initialize(ClubChatPage page, List<ClubDetails> clubs, int activeClub)
  {
    clubList = clubs;
    curClubIndex = activeClub;
    chatPage = page;

    bool shouldDisplayBtns = clubs.Count > 1;
    nextClubBtn.gameObject.SetActive(shouldDisplayBtns);
    prevClubBtn.gameObject.SetActive(shouldDisplayBtns);

    UpdateUI();
  }

  /// <summary>
  /// Wraps around, so with 3 clubs index 2 steps to 0.
  /// </summary>
  public void OnNextTapped()
  {
    curClubIndex = (curClubIndex + 1) % clubList.Count;
    UpdateUI();

    if (clubPage)
    {
      clubPage.UpdateSelectedClubIndex(curClubIndex);
    }
    if (chatPage)
    {
      chatPage.UpdateSelectedClubIndex(curClubIndex);
    }
  }

  public void OnPrevTapped()
  {
    // Adding Count keeps the operand non-negative, so with 3 clubs index 0 steps back to 2 rather
    // than to -1.
    curClubIndex = (curClubIndex - 1 + clubList.Count) % clubList.Count;
    UpdateUI();

    if (clubPage)
    {
      clubPage.UpdateSelectedClubIndex(curClubIndex);
    }
    if (chatPage)
    {
      chatPage.UpdateSelectedClubIndex(curClubIndex);
    }
  }

  public void UpdateUI()
  {
    clubName.text = clubList[curClubIndex].DisplayName;

    UpdateClubsBadge();
  }

  /// <summary>
  /// With a clubs page, the current club's pending actions are subtracted from the total. For
  /// example, 5 in total with 2 here shows 3.
  /// </summary>
  public void UpdateClubsBadge()
  {
    int actionCount = 0;

    if (clubPage != null)
    {
      actionCount = GameManager.Instance.userData.User.ClubManager.GetTotalPendingOfficerActions();
      actionCount -= GameManager.Instance.userData.User.ClubManager.GetPendingOfficerActionsForClub(clubList[curClubIndex].ClubId);

    }
    else
    {
      actionCount = GameManager.Instance.userData.User.ChatManager.GetUnreadCountForAllClubs();
    }

    if (ClubBadge != null)
    {
      ClubBadge.SetActive(actionCount > 0);
    }

    if (ClubBadgeCount != null)
    {
      ClubBadgeCount.text = actionCount.ToString();
    }
  }
}
