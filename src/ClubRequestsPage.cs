/*
 * Officer view of a club's join requests. Initialize fetches them, and RepopulateCells makes
 * pending requests into cells with accept and reject actions and all other requests into rejected
 * cells with an accept action. ReorderCells then places the cells under their headers in
 * contentLayer. Accepting a request removes its cell, and rejecting a pending request moves it to
 * the rejected list once the server confirms. Every server action uses OnRequestActionFailed,
 * which closes the spinner and shows a fixed popup, and each section can be collapsed on its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClubRequestsPage : MonoBehaviour
{
    private bool pendingCollapsed;
    [SerializeField] private GameObject pendingHeader;
    [SerializeField] private GameObject rejectedHeader;
    [SerializeField] private GameObject noRequestsHeader;
    [SerializeField] private GameObject contentLayer;

    [SerializeField] private PendingRequestCell pendingCellPrefab;
    [SerializeField] private RejectedRequestCell rejectedCellPrefab;
    [SerializeField] private Text pendingCollapseText;
    [SerializeField] private Text rejectedCollapseText;

    private bool rejectedCollapsed;

    private User user;
    private string clubId;

    List<PendingRequestCell> pendingCells = new List<PendingRequestCell>();
    List<RejectedRequestCell> rejectedCells = new List<RejectedRequestCell>();

    public void Initialize(User _user, string _clubId)
    {
        user = _user;
        clubId = _clubId;
        user.ClubManager.GetRequestsForClub(clubId, OnRequestsReceived, OnRequestActionFailed);
    }

    /// <summary>
    /// This popup is shown for every failed action; the result text from ClubManager is not
    /// displayed.
    /// </summary>
    public void OnRequestActionFailed(string result)
    {
        UIManager.CloseSpinner();
        UIManager.Instance.OpenInformationPopup("Request Action Failed!", "No user with that name!", true);
    }

    public void OnRequestsReceived(List<ClubJoinRequest> requests)
    {
        RepopulateCells(requests);
        // The headers follow the cell counts, so when there are no cells of either kind only the
        // empty-state header shows.
        bool have_pending = pendingCells.Count > 0;
        bool have_rejected = rejectedCells.Count > 0;
        noRequestsHeader.SetActive(!have_pending && !have_rejected);
        pendingHeader.SetActive(have_pending);
        rejectedHeader.SetActive(have_rejected);
    }

    public void OnPendingTapped()
    {
        pendingCollapsed = !pendingCollapsed;
        // "[ - ]" marks an expanded section and "[+]" a collapsed one.
        pendingCollapseText.text = !pendingCollapsed ? "[ - ]" : "[+]";
        foreach (var cell in pendingCells)
        {
            cell.gameObject.SetActive(!pendingCollapsed);
        }
    }

    public void OnRejectedTapped()
    {
        rejectedCollapsed = !rejectedCollapsed;
        rejectedCollapseText.text = !rejectedCollapsed ? "[ - ]" : "[+]";
        foreach (var cell in rejectedCells)
        {
            cell.gameObject.SetActive(!rejectedCollapsed);
        }
    }

    public void OnCloseTapped()
    {
        // Closing switches the active club page to its My Club tab.
        UIManager.Instance.DoIfActive((page) => { page.SwitchTabs(ClubPage.ClubTabs.MyClub); });
    }

    /// <summary>
    /// Removes the first cell for the given user. The return right after Remove is needed, because
    /// continuing a foreach over a modified List throws InvalidOperationException.
    /// </summary>
    void DeleteFromPendingList(string userId)
    {
        foreach (var item in pendingCells)
        {
            if (item.UserId == userId)
            {
                Destroy(item.gameObject);
                pendingCells.Remove(item);
                return;
            }
        }
    }

    void DeleteFromRejectedList(string userId)
    {
        foreach (var item in rejectedCells)
        {
            if (item.UserId == userId)
            {
                Destroy(item.gameObject);
                rejectedCells.Remove(item);
                return;
            }
        }
    }

    /// <summary>
    /// The spinner covers the call. On success the pending cell is removed and no rejected cell is
    /// made.
    /// </summary>
    public void AcceptPending(string userId)
    {
        UIManager.ShowSpinner();
        user.ClubManager.AcceptRequest(clubId, userId, () =>
        {
            UIManager.CloseSpinner();
            DeleteFromPendingList(userId);
            ReorderCells();
        }, OnRequestActionFailed);
    }

    /// <summary>
    /// Takes the whole request so a rejected cell can be built from it once the server confirms. If
    /// the call fails, the request stays in the pending list.
    /// </summary>
    public void Reject(ClubJoinRequest request)
    {
        UIManager.ShowSpinner();
        user.ClubManager.RejectRequest(clubId, request.RequesterId, () =>
        {
            UIManager.CloseSpinner();
            user.ClubManager.SoftRefresh();
            DeleteFromPendingList(request.RequesterId);
            var cell = Instantiate(rejectedCellPrefab);
            cell.Initialize(request);
            cell.acceptAction = () =>
            {
                AcceptRejected(request.RequesterId);
            };
            rejectedCells.Add(cell);
            ReorderCells();
        }, OnRequestActionFailed);
    }

    /// <summary>
    /// Unlike AcceptPending this shows no spinner, although the shared failure handler still calls
    /// CloseSpinner.
    /// </summary>
    public void AcceptRejected(string userId)
    {
        user.ClubManager.AcceptRequest(clubId, userId, () =>
        {
            DeleteFromRejectedList(userId);
            ReorderCells();
        }, OnRequestActionFailed);
    }

    /// <summary>
    /// Adds cells without clearing the existing ones, and any state other than Pending counts as
    /// rejected. Each closure captures its own request, so every button acts on its own row.
    /// </summary>
    public void RepopulateCells(List<ClubJoinRequest> requests)
    {
        foreach (var request in requests)
        {
            if (request.State == ClubJoinRequest.RequestState.Pending)
            {
                var cell = Instantiate(pendingCellPrefab);
                cell.Initialize(request);
                cell.acceptAction = () =>
                {
                    AcceptPending(request.RequesterId);
                };
                cell.rejectAction = () =>
                {
                    Reject(request);
                };
                pendingCells.Add(cell);
            }
            else
            {
                var cell = Instantiate(rejectedCellPrefab);
                cell.Initialize(request);
                cell.acceptAction = () =>
                {
                    AcceptRejected(request.RequesterId);
                };
                rejectedCells.Add(cell);
            }
        }
        ReorderCells();
    }

    /// <summary>
    /// Reparenting makes a cell the last child, and each pending cell then moves to just before the
    /// current last child. This keeps the list order and leaves that last child after the pending
    /// block. The rejected header then moves to the end, followed by each rejected cell in list
    /// order. It runs after every change so that newly made cells get placed.
    /// </summary>
    private void ReorderCells()
    {
        foreach (var pending in pendingCells)
        {
            pending.transform.SetParent(contentLayer.transform, false);
            pending.transform.SetSiblingIndex(contentLayer.transform.childCount - 2);
        }
        rejectedHeader.transform.SetSiblingIndex(contentLayer.transform.childCount - 1);
        foreach (var rejected in rejectedCells)
        {
            rejected.transform.SetParent(contentLayer.transform, false);
            rejected.transform.SetSiblingIndex(contentLayer.transform.childCount - 1);
        }
    }
}
