/*
 * Fills a club header in one of two ways: for the active club it shows the icon and, for founders
 * and officers, an admin button; as a list cell for a club summary it shows the cell button and
 * hides the admin button. The single callback stored by SetButtonAction is what OnButtonTapped
 * runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClubInfoWidget : MonoBehaviour
{
    [SerializeField] private Text clubName;
    [SerializeField] private Text clubDescription;
    [SerializeField] private Image clubIcon;

    [SerializeField] private Button adminOptionsBtn;
    [SerializeField] private Button cellBtn;

    Action buttonAction;


    public void SetButtonAction(Action action)
    {
        buttonAction = action;
    }

    public void Initialize(User user, ClubDetails clubDetails)
    {
        clubName.text = clubDetails.DisplayName;
        clubDescription.text = clubDetails.Description;
        cellBtn.gameObject.SetActive(false);
        var memberrole = clubDetails.GetMemberRoleById(user.UserId);
        // Only the Founder and Officer roles get admin options; any other role hides the button.
        var isofficer = memberrole == ClubMembershipLevel.Founder || memberrole == ClubMembershipLevel.Officer;
        adminOptionsBtn.gameObject.SetActive(isofficer);
        clubIcon.sprite = GameManager.Instance.designInformation.getClubIcon(clubDetails.Icon);
    }

    /// <summary>
    /// The icon is not set here, so the cell keeps whatever sprite it already had.
    /// </summary>
    public void InitializeAsCell(User user, ClubSummary clubSummary)
    {
        clubName.text = clubSummary.DisplayName;
        clubDescription.text = clubSummary.Description;
        adminOptionsBtn.gameObject.SetActive(false);
        cellBtn.gameObject.SetActive(true);
    }

    public void OnButtonTapped()
    {
        if (buttonAction != null) buttonAction();
    }
}
