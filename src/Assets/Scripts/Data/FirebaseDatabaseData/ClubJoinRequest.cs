/*
 * Turns one club join request JSON object into read-only values: the club, the requesting user,
 * the send time and a request state that defaults to Pending.
 */
using UnityEngine;
using Firebase.Auth;
using Firebase.Database;
using SimpleJSON;

public class ClubJoinRequest
{
	public enum RequestState
	{
		Pending,
		Rejected
	}

	public ClubJoinRequest(JSONObject obj)
	{
		ClubId = obj["ClubId"];
		RequesterId = obj["UserId"];
		RequesterName = obj["UserName"];
		SentTimestamp = (long)obj["Timestamp"].AsDouble;
		// A request stored without a State key counts as Pending, so only an explicit value can
		// mark it Rejected.
		if (obj["State"] != null)
		{
			State = ((string)obj["State"]).ToEnum<RequestState>();
		}
		else
		{
			State = RequestState.Pending;
		}
	}

	public string ClubId { get; private set; }
	public string RequesterId { get; private set; }
	public string RequesterName { get; private set; }
	public long SentTimestamp { get; private set; }
	public RequestState State { get; private set; }

	public override string ToString()
	{
		return RequesterName + "[" + RequesterId + "] Requested to join Club " + ClubId + " at " + SentTimestamp + " {Status: "+State+"}";
	}
}
