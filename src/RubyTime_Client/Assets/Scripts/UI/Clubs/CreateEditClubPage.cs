/*
 * Drives one form for both creating and editing a club, chosen by which Initialize overload runs.
 * The one-argument overload sets create mode with an Open type and a random icon; the other
 * pre-fills an existing club's name, description, type and icon and hides the create button. Input
 * callbacks check the name (3 to 20 characters) and description (3 to 200), set the create
 * button's state and, in edit mode, reveal the edit button once anything changes. Create, update
 * and disband each show a spinner, call the club manager, and close the page on success or show
 * the error on failure.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateEditClubPage : MonoBehaviour
{
	[SerializeField]
	private Button createBtn;

	[SerializeField]
	private Button editBtn;

	[SerializeField]
	private Button disbandBtn;

	[SerializeField]
	private Button closeBtn;

	[SerializeField]
	private Dropdown typeDropdown;

	[SerializeField]
	private GameObject openDescriptionText;

	[SerializeField]
	private GameObject closedDescriptionText;

	[SerializeField]
	private Image clubIcon;

	[SerializeField]
	private InputField nameInput;

	[SerializeField]
	private InputField descriptionInput;

	private User user;

	private bool isCreating;

	private ClubType type;

	private ClubDetails editDetails;

	private int newIconIndex;

	private string selectedClubIcon;

	public void Initialize(User _user)
	{
		user = _user;
		isCreating = true;
		type = ClubType.Open;
		openDescriptionText.SetActive(value: true);
		closedDescriptionText.SetActive(value: false);
		closeBtn.gameObject.SetActive(value: false);
		UpdateClubTypeText();
		List<ClubIconOption> clubIconsToDisplay = GameManager.Instance.designInformation.clubIconsToDisplay;
		// Random.Range with int bounds excludes the maximum, so the index runs from 0 to Count - 1
		// and any listed icon can be picked.
		ClubIconOption clubIconOption = clubIconsToDisplay[UnityEngine.Random.Range(0, clubIconsToDisplay.Count)];
		selectedClubIcon = clubIconOption.id;
		clubIcon.sprite = GameManager.Instance.designInformation.getClubIconOption(selectedClubIcon).Icon;
	}

	public void Initialize(User _user, ClubDetails details)
	{
		user = _user;
		isCreating = false;
		type = details.Type;
		editDetails = details;
		nameInput.text = details.DisplayName;
		descriptionInput.text = details.Description;
		createBtn.gameObject.SetActive(value: false);
		ClubMembershipLevel memberRoleById = details.GetMemberRoleById(_user.UserId);
		// Only the club's Leader sees the disband button.
		disbandBtn.gameObject.SetActive(memberRoleById == ClubMembershipLevel.Leader);
		// Dropdown option 0 is Open and option 1 is InviteOnly, the same mapping OnChangeClubType
		// reads back.
		typeDropdown.value = (type == ClubType.Open) ? 0 : 1;
		editBtn.gameObject.SetActive(value: false);
		selectedClubIcon = details.Icon;
		// A null icon id becomes an empty string before the lookup; if no icon option matches it,
		// a random listed icon replaces it so the sprite lookup below finds one.
		if (string.IsNullOrEmpty(selectedClubIcon))
		{
			selectedClubIcon = string.Empty;
		}
		if (GameManager.Instance.designInformation.getClubIconOption(selectedClubIcon) == null)
		{
			List<ClubIconOption> clubIconsToDisplay = GameManager.Instance.designInformation.clubIconsToDisplay;
			ClubIconOption clubIconOption = clubIconsToDisplay[UnityEngine.Random.Range(0, clubIconsToDisplay.Count)];
			selectedClubIcon = clubIconOption.id;
		}
		clubIcon.sprite = GameManager.Instance.designInformation.getClubIconOption(selectedClubIcon).Icon;
		UpdateClubTypeText();
	}

	private void UpdateClubTypeText()
	{
		openDescriptionText.SetActive(type == ClubType.Open);
		closedDescriptionText.SetActive(type == ClubType.InviteOnly);
	}

	private bool ValidName()
	{
		int length = nameInput.text.Length;
		// Bounds are inclusive: 3 and 20 characters pass, 2 and 21 fail.
		return length >= 3 && length <= 20;
	}

	private bool ValidDescription()
	{
		int length = descriptionInput.text.Length;
		return length >= 3 && length <= 200;
	}

	public void OnNameEntered(string text)
	{
		// Out-of-range text shows a popup and returns before the edit and create buttons are
		// touched.
		if (text.Length > 20)
		{
			UIManager.Instance.OpenInformationPopup("Invalid name!", "Your club name cannot exceed 20 characters!", false);
			return;
		}
		if (text.Length < 3)
		{
			UIManager.Instance.OpenInformationPopup("Invalid name!", "Your club name must be at least 3 characters!", false);
			return;
		}
		if (!isCreating)
		{
			editBtn.gameObject.SetActive(value: true);
		}
		nameInput.text = text;
		// The name has just passed its check, so the create button depends only on the
		// description; OnDescriptionEntered mirrors this with the name.
		if (ValidDescription())
		{
			createBtn.interactable = true;
		}
		else
		{
			createBtn.interactable = false;
		}
	}

	public void OnDescriptionEntered(string text)
	{
		if (text.Length > 200)
		{
			UIManager.Instance.OpenInformationPopup("Invalid Description!", "Your club description cannot exceed 200 characters!", false);
			return;
		}
		if (text.Length < 3)
		{
			UIManager.Instance.OpenInformationPopup("Invalid Description!", "Your club description must be at least 3 characters!", false);
			return;
		}
		if (!isCreating)
		{
			editBtn.gameObject.SetActive(value: true);
		}
		descriptionInput.text = text;
		if (ValidName())
		{
			createBtn.interactable = true;
		}
		else
		{
			createBtn.interactable = false;
		}
	}

	public void SwitchIcon()
	{
		ClubIconOption clubIconOption = GameManager.Instance.designInformation.getClubIconOption(selectedClubIcon);
		// num starts at -1 so an icon missing from the display list advances to index 0; otherwise
		// it steps forward and wraps, e.g. with 5 icons index 4 becomes (4 + 1) % 5 = 0.
		int num = -1;
		if (clubIconOption != null && GameManager.Instance.designInformation.clubIconsToDisplay.Contains(clubIconOption))
		{
			num = GameManager.Instance.designInformation.clubIconsToDisplay.IndexOf(clubIconOption);
		}
		num = (num + 1) % GameManager.Instance.designInformation.clubIconsToDisplay.Count;
		clubIconOption = GameManager.Instance.designInformation.clubIconsToDisplay[num];
		selectedClubIcon = clubIconOption.id;
		clubIcon.sprite = clubIconOption.Icon;
		if (!isCreating)
		{
			editBtn.gameObject.SetActive(value: true);
		}
	}

	public void OnCreateTapped()
	{
		// Both fields are checked again; if either fails, nothing is sent and no popup appears.
		if (ValidName() && ValidDescription())
		{
			UIManager.ShowSpinner();
			user.ClubManager.CreateNewClub(nameInput.text, descriptionInput.text, selectedClubIcon, type, delegate
			{
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("Created club!", "Successfully created club!", false);
				// After the club list is refreshed, the last affiliated club is made active and
				// the MyClub tab opened.
				UIManager.Instance.DoIfActive(delegate(ClubPage page)
				{
					page.OnGetClubsSuccess();
					int num2 = user.ClubManager.GetUserAffiliatedClubs().Count - 1;
					user.ClubManager.CurrentActiveClubIndex = num2;
					page.SwitchTabs(ClubPage.ClubTabs.MyClub);
				});
				OnCloseTapped();
			}, delegate(string result)
			{
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("Create Failed!", result, true);
			});
		}
	}

	public void OnUpdateTapped()
	{
		if (ValidName() && ValidDescription())
		{
			UIManager.ShowSpinner();
			user.ClubManager.UpdateClubDetails(editDetails.ClubId, nameInput.text, descriptionInput.text, selectedClubIcon, type, delegate
			{
				UIManager.CloseSpinner();
				// The manager's data is refreshed with SoftRefresh before the page closes.
				user.ClubManager.SoftRefresh();
				OnCloseTapped();
			}, delegate(string result)
			{
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("Update failed!", result, true);
			});
		}
	}

	public void OnDisbandTapped()
	{
		// Nothing is sent until the user confirms; the cancel callback does nothing.
		UIManager.Instance.OpenConfirmationPopup("Disband Club?", "Are you sure you would like to disband this club? No Take-backs!", delegate
		{
			UIManager.ShowSpinner();
			user.ClubManager.DisbandClub(editDetails.ClubId, delegate
			{
				UIManager.CloseSpinner();
				UIManager.Instance.DoIfActive(delegate(ClubPage page)
				{
					page.OnGetClubsSuccess();
					// The MyClub tab is switched to only when disbanding leaves the user with no
					// clubs.
					if (user.ClubManager.GetUserAffiliatedClubs().Count == 0)
					{
						page.SwitchTabs(ClubPage.ClubTabs.MyClub);
					}
				});
				UIManager.Instance.OpenInformationPopup("Disband success!", "Disbanded the club!", false);
				OnCloseTapped();
			}, delegate(string result)
			{
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("Disband failed!", result, true);
			});
		}, delegate
		{
		});
	}

	public void OnCloseTapped()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void OnChangeClubType(int value)
	{
		// 0 selects Open; every other value selects InviteOnly.
		if (value == 0)
		{
			type = ClubType.Open;
		}
		else
		{
			type = ClubType.InviteOnly;
		}
		UpdateClubTypeText();
		if (!isCreating)
		{
			editBtn.gameObject.SetActive(value: true);
		}
	}
}
