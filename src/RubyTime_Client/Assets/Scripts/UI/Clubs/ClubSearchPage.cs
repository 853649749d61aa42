/*
 * Lets the user search clubs by name and open a result. Initialize stores the user and parent page
 * and replays any stored previous search. OnSearchTapped asks the club manager for matches and
 * passes them to PopulateCellsAfterSearch, which rebuilds the result cells. Tapping a cell runs
 * OnClubTapped, which either jumps to the user's own club or opens a guest details page.
 * Initialize must run before the search and tap handlers, which read user.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClubSearchPage : MonoBehaviour
{
	[SerializeField]
	private GameObject defaultCell;

	[SerializeField]
	private GameObject noClubsCell;

	[SerializeField]
	private ClubInfoWidget clubCellPrefab;

	[SerializeField]
	private GameObject searchContentLayer;

	[SerializeField]
	private InputField searchField;

	[SerializeField]
	private Button searchButton;

	[SerializeField]
	private GuestClubPage detailsPagePrefab;

	private User user;

	private List<ClubInfoWidget> clubResultCells;

	private ClubPage parent;

	public void Initialize(User _user, ClubPage _parent)
	{
		user = _user;
		parent = _parent;
		clubResultCells = new List<ClubInfoWidget>();
		noClubsCell.SetActive(false);
		// Hides the default placeholder once the user belongs to at least one club; with zero
		// clubs it keeps its scene state.
		int count = user.ClubManager.GetUserAffiliatedClubs().Count;
		if (count > 0)
		{
			defaultCell.SetActive(false);
		}
		List<ClubSummary> lastResultCache;
		string lastSearch;
		// When a previous search is stored, its query and cached results are restored, so the page
		// reopens showing the same list.
		if (user.ClubManager.GetPreviousSearch(out lastResultCache, out lastSearch))
		{
			searchField.text = lastSearch;
			PopulateCellsAfterSearch(lastResultCache);
		}
	}

	private bool IsSearchValid(string name)
	{
		return name.Length >= 3;
	}

	public void OnTextChanged(string inputText)
	{
		searchButton.interactable = IsSearchValid(inputText);
	}

	public void OnCreateTapped()
	{
		parent.OnTapCreate();
	}

	public void OnSearchTapped()
	{
		if (IsSearchValid(searchField.text))
		{
			user.ClubManager.GetClubsContaining(searchField.text, PopulateCellsAfterSearch, delegate
			{
				UIManager.Instance.OpenInformationPopup("Search Failed!", "No user with that name!", true);
			});
		}
	}

	public void PopulateCellsAfterSearch(List<ClubSummary> clubsFound)
	{
		// Cells from the previous search are destroyed and the list cleared first, so repeated
		// searches do not stack results.
		foreach (ClubInfoWidget clubResultCell in clubResultCells)
		{
			UnityEngine.Object.Destroy(clubResultCell.gameObject);
		}
		clubResultCells.Clear();
		defaultCell.SetActive(false);
		if (clubsFound.Count == 0)
		{
			noClubsCell.SetActive(true);
			return;
		}
		noClubsCell.SetActive(false);
		foreach (ClubSummary club in clubsFound)
		{
			ClubInfoWidget clubInfoWidget = UnityEngine.Object.Instantiate(clubCellPrefab);
			clubInfoWidget.InitializeAsCell(user, club);
			clubInfoWidget.transform.SetParent(searchContentLayer.transform, worldPositionStays: false);
			clubInfoWidget.transform.SetSiblingIndex(searchContentLayer.transform.childCount - 1);
			// The foreach variable is captured per iteration, so each cell opens its own ClubId.
			clubInfoWidget.SetButtonAction(delegate
			{
				OnClubTapped(club.ClubId);
			});
			clubResultCells.Add(clubInfoWidget);
		}
	}

	public void OnClubTapped(string clubId)
	{
		List<ClubDetails> userAffiliatedClubs = user.ClubManager.GetUserAffiliatedClubs();
		// The matched position becomes CurrentActiveClubIndex, so it relies on this list's order;
		// the user's own clubs go to the MyClub tab with no network lookup.
		for (int i = 0; i < userAffiliatedClubs.Count; i++)
		{
			if (userAffiliatedClubs[i].ClubId == clubId)
			{
				user.ClubManager.CurrentActiveClubIndex = i;
				UIManager.Instance.DoIfActive(delegate(ClubPage page)
				{
					page.SwitchTabs(ClubPage.ClubTabs.MyClub);
				});
				return;
			}
		}
		// A club the user isn't in is fetched and shown in a GuestClubPage parented under this
		// page; a failure shows the returned message.
		user.ClubManager.GetDetailsForClub(clubId, delegate(ClubDetails result)
		{
			GuestClubPage guestClubPage = UnityEngine.Object.Instantiate(detailsPagePrefab);
			guestClubPage.Initialize(user, result);
			guestClubPage.transform.SetParent(base.transform, worldPositionStays: false);
		}, delegate(string result)
		{
			UIManager.Instance.OpenInformationPopup("Details Unavailable!", result, true);
		});
	}
}
