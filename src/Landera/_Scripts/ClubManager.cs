/*
 * Keeps the signed-in user's club state and forwards every club operation to the Firebase database
 * manager reached through GameManager, each call taking success and failure callbacks. Initialize
 * fetches the user's affiliated clubs, then their outstanding join requests. It moves
 * UserClubState from Fetching to Ready or Failed and runs the callbacks queued by
 * DoWhenUserClubsReady. Calls that change membership re-fetch the affiliated list through
 * SyncClubData before reporting success, while disband and leave drop the club from the local list
 * directly. ClubSummary holds a club's display fields, parsed from either a JSON object or a
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class ClubManager
{
    /// <summary>
    /// Starts with no club data and state NotStarted. The club and request lists stay null until a
    /// fetch succeeds, while the search and details caches start empty.
    /// </summary>
    public ClubManager(User _user)
    {
        User = _user;
        userAffiliatedClubs = null;
        outstandingRequests = null;
        CurrentActiveClubIndex = 0;
        UserClubState = ClubRetreivalState.NotStarted;
        whenUserReadyActions = null;
        LastSearch = string.Empty;
        cachedSearch = new List<ClubSummary>();
        cachedClubDetails = new Dictionary<string, ClubDetails>();
    }

    /// <summary>
    /// Clubs the user belongs to. Each successful fetch replaces the whole list, and
    /// CurrentActiveClubIndex indexes into it.
    /// </summary>
    private List<ClubDetails> userAffiliatedClubs;
    /// <summary>
    /// Join requests the user has sent. HasRequestForClub treats null as having none.
    /// </summary>
    private List<ClubJoinRequest> outstandingRequests;

    /// <summary>
    /// Multicast delegate holding the callbacks that wait for Initialize to finish. It is invoked
    /// once with true or false and then cleared.
    /// </summary>
    private Action<bool> whenUserReadyActions;
    private List<ClubSummary> cachedSearch;
    /// <summary>
    /// Club details keyed by club id. A later fetch of the same id overwrites the earlier entry.
    /// </summary>
    private Dictionary<string, ClubDetails> cachedClubDetails;

    public User User { get; private set; }

    /// <summary>
    /// Position of the active club in the affiliated list. Setting it does no check; only
    /// ValidateIndex corrects it.
    /// </summary>
    public int CurrentActiveClubIndex { get; set; }
    public ClubRetreivalState UserClubState { get; private set; }
    /// <summary>
    /// Empty until a search succeeds. GetPreviousSearch uses its length to tell whether a cached
    /// result exists.
    /// </summary>
    public string LastSearch { get; private set; }


    /// <summary>
    /// Re-fetches only the affiliated clubs, not the join requests, and leaves UserClubState
    /// unchanged. The membership-changing methods below chain their success through this call.
    /// </summary>
    public void SyncClubData(Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetAffiliatedClubsForUser(User.UserId,
            results =>
            {
                userAffiliatedClubs = results;
                // The index is validated before onSuccess runs, so callers see a position inside
                // the new list. For example, index 2 with a returned list of 2 clubs becomes 0.
                ValidateIndex();
                onSuccess();
            },
            error =>
            {
                onFail(error);
            });
    }

    /// <summary>
    /// Refreshes the clubs and then the join requests without touching UserClubState or the queued
    /// callbacks. Failures are reported only through a popup.
    /// </summary>
    public void SoftRefresh()
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetAffiliatedClubsForUser(User.UserId,
            results =>
            {
                userAffiliatedClubs = new List<ClubDetails>();
                userAffiliatedClubs = results;
                // The badges update as soon as the clubs arrive, before the join requests are
                // fetched.
                UIManager.Instance.DoIfActive<ClubPage>(page => page.UpdateClubsBadge());
                UIBottomTabBar bottomTabs = UIManager.Instance.GetActivePage().BottomTabBar;
                if (bottomTabs)
                {
                    bottomTabs.UpdateClubsBadge();
                }

                ValidateIndex();

                GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetOutstandingClubJoinRequests(User.UserId,
                    result =>
                    {
                        outstandingRequests = result;
                    },
                    error =>
                    {
                        UIManager.Instance.OpenInformationPopup("Club error!", "Failed to update club data!", true);
                    });
            },
            error =>
            {
                UIManager.Instance.OpenInformationPopup("Club error!", "Failed to update club data!", true);
            });
    }

    /// <summary>
    /// Runs the action at once with true when the state is Ready. Otherwise it queues the action
    /// and calls Initialize, which returns early if a fetch is already running. Every caller queued
    /// during one fetch is therefore invoked by that fetch's result.
    /// </summary>
    public void DoWhenUserClubsReady(Action<bool> action)
    {
        if (IsInitialized())
        {
            action(true);
        }
        else
        {
            whenUserReadyActions += action;
            Initialize();
        }
    }

    /// <summary>
    /// A fetch starts only from NotStarted or Failed. A failed load can be retried by calling
    /// again, while Fetching and Ready are left alone.
    /// </summary>
    public void Initialize()
    {
        if (UserClubState != ClubRetreivalState.NotStarted && UserClubState != ClubRetreivalState.Failed)
        {
            return;
        }

        // Set before the request goes out, so a second call made during the fetch hits the guard
        // above.
        UserClubState = ClubRetreivalState.Fetching;
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetAffiliatedClubsForUser(User.UserId,
            results =>
            {
                userAffiliatedClubs = new List<ClubDetails>();
                userAffiliatedClubs = results;
                ValidateIndex();
                // Join requests are fetched only after the clubs succeed, so Ready is reached only
                // when both have arrived.
                GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetOutstandingClubJoinRequests(User.UserId,
                    result =>
                    {
                        outstandingRequests = result;
                        // Ready is set before the badges update and the callbacks run, so any
                        // IsInitialized check made by them sees the loaded data.
                        UserClubState = ClubRetreivalState.Ready;
                        UIManager.Instance.DoIfActive<ClubPage>(page => page.UpdateClubsBadge());
                        UIBottomTabBar bottomTabs = UIManager.Instance.GetActivePage().BottomTabBar;
                        if (bottomTabs)
                        {
                            bottomTabs.UpdateClubsBadge();
                        }

                        if (whenUserReadyActions != null)
                        {
                            whenUserReadyActions(true);
                        }

                        // Cleared after invoking, so each queued callback runs once.
                        whenUserReadyActions = null;
                    },
                    error =>
                    {
                        UIManager.Instance.OpenInformationPopup("Failed to get things!", error, true);
                        UserClubState = ClubRetreivalState.Failed;
                        if (whenUserReadyActions != null)
                        {
                            whenUserReadyActions(false);
                        }

                        whenUserReadyActions = null;
                    });
            },
            error =>
            {
                UIManager.Instance.OpenInformationPopup("Failed to get things!", error, true);
                UserClubState = ClubRetreivalState.Failed;
                if (whenUserReadyActions != null)
                {
                    whenUserReadyActions(false);
                }

                whenUserReadyActions = null;
            });
    }

    public bool IsInitialized()
    {
        return UserClubState == ClubRetreivalState.Ready;
    }

    /// <summary>
    /// Sums NumberOfPendingRequests over the clubs where the user is Officer or Leader. For
    /// example, leading a club with 3 pending requests while being a plain member of one with 5
    /// gives 3. Returns 0 before Initialize completes.
    /// </summary>
    public int GetTotalPendingOfficerActions()
    {
        if (!IsInitialized())
        {
            return 0;
        }

        int total = 0;

        foreach (ClubDetails details in userAffiliatedClubs)
        {
            ClubMembershipLevel userlevel = details.GetMemberRoleById(User.UserId);
            if (userlevel == ClubMembershipLevel.Officer || userlevel == ClubMembershipLevel.Leader)
            {
                total += details.NumberOfPendingRequests;
            }
        }

        return total;
    }

    /// <summary>
    /// Same rule as GetTotalPendingOfficerActions, limited to clubs whose id equals clubId. Returns
    /// 0 when no club matches or the data is not ready.
    /// </summary>
    public int GetPendingOfficerActionsForClub(string clubId)
    {
        if (!IsInitialized())
        {
            return 0;
        }

        int total = 0;

        foreach (ClubDetails details in userAffiliatedClubs)
        {
            if (details.ClubId != clubId)
            {
                continue;
            }

            ClubMembershipLevel userlevel = details.GetMemberRoleById(User.UserId);
            if (userlevel == ClubMembershipLevel.Officer || userlevel == ClubMembershipLevel.Leader)
            {
                total += details.NumberOfPendingRequests;
            }
        }

        return total;
    }

    /// <summary>
    /// Returns the field itself, so changes the caller makes to the list change this manager's
    /// state.
    /// </summary>
    public List<ClubDetails> GetUserAffiliatedClubs()
    {
        return userAffiliatedClubs;
    }

    public List<ClubJoinRequest> GetOutstandingRequests()
    {
        return outstandingRequests;
    }

    /// <summary>
    /// Linear scan of the user's outstanding join requests, matched by club id.
    /// </summary>
    public bool HasRequestForClub(string clubId)
    {
        if (outstandingRequests == null)
        {
            return false;
        }

        foreach (ClubJoinRequest req in outstandingRequests)
        {
            if (req.ClubId == clubId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the upper bound is checked: any index at or beyond the list count falls back to the
    /// first club.
    /// </summary>
    public void ValidateIndex()
    {
        if (CurrentActiveClubIndex >= userAffiliatedClubs.Count)
        {
            CurrentActiveClubIndex = 0;
        }
    }

    public ClubDetails GetActiveClub()
    {
        return userAffiliatedClubs[CurrentActiveClubIndex];
    }

    /// <summary>
    /// Returns false with null outputs until a search has succeeded. After that it hands back the
    /// last successful search string and its results.
    /// </summary>
    public bool GetPreviousSearch(out List<ClubSummary> clubs, out string search)
    {
        if (LastSearch.Length == 0)
        {
            clubs = null;
            search = null;
            return false;
        }

        clubs = cachedSearch;
        search = LastSearch;
        return true;
    }

    /// <summary>
    /// LastSearch and cachedSearch change only on success, so a failed search leaves the previous
    /// cached result available to GetPreviousSearch.
    /// </summary>
    public void GetClubsContaining(string searchString, Action<List<ClubSummary>> onSuccess, Action<string> onFail)
    {
        // The database call takes two failure callbacks. The first one's argument is turned into
        // text with ToString and the second is already a string; both reach onFail.
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.SearchForClubsContaining(searchString,
            results =>
            {
                LastSearch = searchString;
                cachedSearch = results;
                onSuccess(results);
            },
            result => onFail(result.ToString()),
            result => onFail(result));
    }

    /// <summary>
    /// Stores the fetched details under clubId before passing them to the caller.
    /// </summary>
    public void GetDetailsForClub(string clubId, Action<ClubDetails> onSucces, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetClubDetails(clubId,
                results =>
                {
                    cachedClubDetails[clubId] = results;
                    onSucces(results);
                },
                result => onFail(result.ToString()),
                onFail
            );
    }

    /// <summary>
    /// After creation the affiliated list is re-synced, so the new club is present before onSuccess
    /// receives its id. A sync failure is reported through onFail even though the club was created.
    /// </summary>
    public void CreateNewClub(string name, string description, string icon, ClubType type, Action<string> onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.CreateNewClub(name, description, icon, type,
            clubId =>
            {
                SyncClubData(() =>
                {
                    onSuccess(clubId);
                },
                result => onFail(result.ToString()));
            },
            result => onFail(result.ToString()),
            onFail);
    }

    public void UpdateClubDetails(string clubId, string name, string description, string icon, ClubType type, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.UpdateClubDetails(clubId, name, description, icon, type,
            onSuccess,
            result => onFail(result.ToString()),
            onFail);
    }

    /// <summary>
    /// Once the database confirms, the first club with this id is removed from the local list
    /// instead of re-fetching.
    /// </summary>
    public void DisbandClub(string clubId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.DisbandClub(clubId,
            () =>
            {
                foreach (ClubDetails details in userAffiliatedClubs)
                {
                    if (details.ClubId == clubId)
                    {
                        // Breaking right after Remove stops the foreach before it advances over
                        // the changed list, which would throw.
                        userAffiliatedClubs.Remove(details);
                        ValidateIndex();
                        break;
                    }
                }

                onSuccess();
            },
            result => onFail(result.ToString()),
            onFail);
    }

    /// <summary>
    /// Passes the callbacks straight through; nothing is cached here.
    /// </summary>
    public void GetPendingInvites(Action<List<ClubInvite>> onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetPendingInvites(User.UserId, onSuccess, onFail);
    }

    public void AcceptPendingInvite(string clubId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.AcceptInvite(clubId,
            onSuccess,
            result => onFail(result.ToString()),
            onFail);
    }

    public void RejectPendingInvite(string clubId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.DeclineInvite(clubId,
            onSuccess,
            result => onFail(result.ToString()),
            onFail);
    }

    public void GetRequestsForClub(string clubId, Action<List<ClubJoinRequest>> onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetOutstandingClubJoinRequestsForClub(clubId, onSuccess, onFail);
    }

    public void AcceptRequest(string clubId, string userId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.ApproveClubJoinRequest(clubId, userId,
            () =>
            {
                SyncClubData(() =>
                {
                    onSuccess();
                },
                errorStatus => onFail(errorStatus.ToString()));
            },
            result => onFail(result.ToString()),
            result => onFail(result.ToString()));
    }

    /// <summary>
    /// Unlike AcceptRequest, this also passes the acting user's id and does not re-sync the
    /// affiliated list.
    /// </summary>
    public void RejectRequest(string clubId, string userId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.RejectClubJoinRequest(User.UserId, clubId, userId,
            onSuccess,
            result => onFail(result.ToString()),
            result => onFail(result.ToString()));
    }

    /// <summary>
    /// Only JoinedClubSuccess re-syncs the clubs before reporting. Any other status code goes to
    /// onSuccess unchanged, so callers must inspect it.
    /// </summary>
    public void RequestJoinClub(string clubId, Action<ClubRequestStatusCode> onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.RequestJoinClub(clubId,
            (result) =>
            {
                if (result == ClubRequestStatusCode.JoinedClubSuccess)
                {
                    SyncClubData(() =>
                    {
                        onSuccess(result);
                    },
                    errorStatus => onFail(errorStatus.ToString()));
                }
                else
                {
                    onSuccess(result);
                }
            },
            result => onFail(result.ToString()),
            onFail);
    }

    /// <summary>
    /// Sends the invite without changing any local state.
    /// </summary>
    public void SendClubInvite(string clubId, string userId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.SendClubInvite(clubId, userId,
            onSuccess,
            result => onFail(result.ToString()),
            result => onFail(result.ToString()));
    }

    /// <summary>
    /// Promote and demote both go through UpdateUserStatus, with Officer or Member respectively.
    /// Each then re-syncs, so the roles read by the pending-action counts are current.
    /// </summary>
    public void PromoteUser(string clubId, string userId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.UpdateUserStatus(clubId, userId, ClubMembershipLevel.Officer,
            () =>
            {
                SyncClubData(() =>
                {
                    onSuccess();
                },
                errorStatus => onFail(errorStatus.ToString()));
            },
            result => onFail(result.ToString()),
            onFail);
    }

    public void DemoteUser(string clubId, string userId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.UpdateUserStatus(clubId, userId, ClubMembershipLevel.Member,
            () =>
            {
                SyncClubData(() =>
                {
                    onSuccess();
                },
                errorStatus => onFail(errorStatus.ToString()));
            },
            result => onFail(result.ToString()),
            onFail);
    }

    /// <summary>
    /// Re-syncs afterwards, so the roles read from the affiliated list reflect the new leader.
    /// </summary>
    public void AppointLeader(string clubId, string userId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.SetNewLeader(clubId, userId,
            () =>
            {
                SyncClubData(() =>
                {
                    onSuccess();
                },
                errorStatus => onFail(errorStatus.ToString()));
            },
            result => onFail(result.ToString()),
            onFail);
    }

    /// <summary>
    /// Kicks the user, then re-syncs the affiliated list before reporting success.
    /// </summary>
    public void KickUser(string clubId, string userId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.KickPlayer(clubId, userId,
            () =>
            {
                SyncClubData(() =>
                {
                    onSuccess();
                },
                errorStatus => onFail(errorStatus.ToString()));
            },
            result => onFail(result.ToString()),
            onFail);
    }

    /// <summary>
    /// Works like DisbandClub: on success the club is dropped locally and the index is revalidated
    /// without a fetch.
    /// </summary>
    public void LeaveClub(string clubId, Action onSuccess, Action<string> onFail)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.LeaveClub(clubId,
            () =>
            {
                foreach (ClubDetails details in userAffiliatedClubs)
                {
                    if (details.ClubId == clubId)
                    {
                        userAffiliatedClubs.Remove(details);
                        ValidateIndex();
                        break;
                    }
                }

                onSuccess();
            },
            result => onFail(result.ToString()),
            onFail);
    }
}

/// <summary>
/// Display data for a club, the type held in search results.
/// </summary>
public class ClubSummary
{
    public ClubSummary() { }

    /// <summary>
    /// Reads the fields from a SimpleJSON object and converts Type through ClubTypeForString.
    /// Neither constructor sets MemberCount, so it stays 0.
    /// </summary>
    public ClubSummary(string clubId, SimpleJSON.JSONObject clubData)
    {
        ClubId = clubId;
        DisplayName = clubData["Name"];
        Description = clubData["Description"];
        Icon = clubData["Icon"];
        Type = FirebaseDatabaseManager.ClubTypeForString(clubData["Type"]);
    }

    /// <summary>
    /// Reads the same fields from a dictionary, casting each value to string. A missing key or a
    /// non-string value throws, and Type is parsed by the ToEnum extension.
    /// </summary>
    public ClubSummary(string clubId, Dictionary<object, object> clubData)
    {
        ClubId = clubId;
        DisplayName = (string)clubData["Name"];
        Description = (string)clubData["Description"];
        Icon = (string)clubData["Icon"];
        Type = ((string)clubData["Type"]).ToEnum<ClubType>();
    }

    public string ClubId { get; protected set; }
    public string DisplayName { get; protected set; }
    public string Description { get; protected set; }
    public string Icon { get; protected set; }
    public int MemberCount { get; protected set; }
    public ClubType Type { get; protected set; }

    /// <summary>
    /// Joins id, name, description and type with colons, leaving out Icon and MemberCount.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[{0}: {1} : {2} : {3}", ClubId, DisplayName, Description, FirebaseDatabaseManager.StringForClubType(Type));
    }

}
