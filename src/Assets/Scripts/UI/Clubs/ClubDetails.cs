/*
 * Reads a club's full details from database JSON: the base summary, a ClubMember for each entry of
 * the Members map, the leader's id and the pending request count. Callers use GetMemberRoleById to
 * find a user's role, which defaults to NotAMember.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
using SimpleJSON;

public class ClubMember
{
	public ClubMember(string name, JSONObject memberData)
	{
		// The member's user id is the key of the Members map entry, not a field inside it.
		UserId = name;
		UserName = memberData["UserName"];
		Role = FirebaseDatabaseManager.ClubMembershipLevelForString(memberData["Role"]);
		// The join time is read as a double and truncated to long.
		Timestamp = (long)memberData["TimestampJoined"].AsDouble;
	}

	public string UserId { get; private set; }
	public string UserName { get; private set; }
	public ClubMembershipLevel Role { get; private set; }
	public long Timestamp { get; private set; }
}

public class ClubDetails : ClubSummary
{
	private int numberOfPendingRequests;

	/// <summary>
	/// The parameterless form leaves Members and LeaderUserId unset, so GetMemberRoleById needs the
	/// JSON constructor.
	/// </summary>
	public ClubDetails() : base()
	{ }

	public ClubDetails(string clubId, JSONObject clubData) :
		base(clubId, clubData)
	{
		Members = new List<ClubMember>();
		JSONObject membersData = clubData["Members"] as JSONObject;
		foreach( var kvp in membersData)
		{
			Members.Add(new ClubMember(kvp.Key, kvp.Value.AsObject));
		}

		LeaderUserId = clubData["Leader"];
		// A missing count reads as 0.
		if (clubData["PendingRequests"] != null)
			numberOfPendingRequests = clubData["PendingRequests"];
		else
			numberOfPendingRequests = 0;
	}

	public string LeaderUserId { get; private set; }
	public List<ClubMember> Members { get; private set; }
	/// <summary>
	/// Negative stored counts are reported as 0, so -2 becomes 0.
	/// </summary>
	public int NumberOfPendingRequests { get { return ( numberOfPendingRequests < 0 ) ? 0 : numberOfPendingRequests; } }

	/// <summary>
	/// A linear scan that returns the first matching member's role.
	/// </summary>
	public ClubMembershipLevel GetMemberRoleById(string userId)
	{
		foreach (ClubMember member in Members)
		{
			if (member.UserId == userId)
			{
				return member.Role;
			}
		}
		return ClubMembershipLevel.NotAMember;
	}
}
