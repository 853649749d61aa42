/*
 * Shows a join request's requester name and keeps their id, with a single accept tap that runs the
 * acceptAction the owner assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RejectedRequestCell : MonoBehaviour
{
    [SerializeField]
    private Text memberName;

    public string UserId { get; private set; }
    public Action acceptAction;

    public void Initialize(ClubJoinRequest request)
    {
        UserId = request.RequesterId;
        memberName.text = request.RequesterName;
    }

    public void OnAcceptTapped()
    {
        acceptAction();
    }
}
