/*
 * One row in a club member list. Initialize decides which buttons are shown, and the Play and
 * Admin callbacks, set by the owner, run when those buttons are tapped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ClubMemberCell : MonoBehaviour
{
    [SerializeField] private Text memberName;

    [SerializeField] private Button adminOptionsBtn;
    [SerializeField] private Button playBtn;

    public Action AdminAction { get; set; }

    public Action PlayAction { get; set; }

    public void Initialize(User user, ClubMember member, bool showAdminOptions)
    {
        var isuser = user.UserId == member.UserId;
        memberName.text = member.UserName;
        // A founder row never gets admin options. Any other row gets them when the viewer has
        // admin rights or the row is the viewer's own, and Play is hidden on the viewer's own row.
        adminOptionsBtn.gameObject.SetActive(member.Role != ClubMembershipLevel.Founder && (showAdminOptions || isuser));
        playBtn.gameObject.SetActive(!isuser);
    }

    public void OnPlayTapped()
    {
        if (PlayAction != null) PlayAction();
    }

    public void OnAdminTapped()
    {
        if (AdminAction != null) AdminAction();
    }
}
