/*
 * Shows one club invite and reports each tap by passing the invite's ClubId to the OnAccept or
 * OnReject handler the owner set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PendingInviteCell : MonoBehaviour
{
    [SerializeField]
    private Text description;
    [SerializeField]
    private Button acceptBtn;
    [SerializeField]
    private Button rejectBtn;

    public string ClubId { get; private set; }
    /// <summary>
    /// Handlers receive the club id, so one handler can serve a whole list of cells; when no
    /// handler is set, the tap does nothing.
    /// </summary>
    public Action<string> OnAccept { get; set; }
    public Action<string> OnReject { get; set; }

    public void Initialize(ClubInvite invite)
    {
        ClubId = invite.ClubId;
        description.text = string.Format("{0} has invited you to join {1}", invite.SenderName, invite.ClubName);
    }

    public void OnAcceptTapped()
    {
        if (OnAccept != null)
        {
            OnAccept(ClubId);
        }
    }

    public void OnRejectTapped()
    {
        if (OnReject != null)
        {
            OnReject(ClubId);
        }
    }
}
