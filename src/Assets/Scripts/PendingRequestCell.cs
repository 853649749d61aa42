/*
 * Shows one join request by the requester's name and keeps the requester's id. Accept and reject
 * taps run the actions the owner assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PendingRequestCell : MonoBehaviour
{
    [SerializeField]
    private Text memberName;

    public string UserId { get; private set; }
    public Action acceptAction;
    public Action rejectAction;

    public void Initialize(ClubJoinRequest request)
    {
        UserId = request.RequesterId;
        memberName.text = request.RequesterName;
    }

    public void OnAcceptTapped()
    {
        acceptAction();
    }

    public void OnRejectTapped ()
    {
        rejectAction();
    }
}
