/*
 * Wraps one club invitation record read from a Firebase database JSON object, exposing the club,
 * the invited user, the sender and the send time as read-only values, with a one-line text form
 * for logging.
 */
using UnityEngine;
using Firebase.Auth;
using Firebase.Database;
using SimpleJSON;

public class ClubInvite
{
    public ClubInvite(JSONObject obj)
    {
        ClubId = obj["ClubId"];
        ClubName = obj["ClubName"];
        // The invitee's id and name come from the generic UserId and UserName keys, not from keys
        // named after the invitee.
        InviteeId = obj["UserId"];
        InviteeName = obj["UserName"];
        SenderId = obj["SenderId"];
        SenderName = obj["SenderName"];
        // The timestamp is read as a double and cast to long, so any fractional part is dropped.
        SentTimestamp = (long)obj["Timestamp"].AsDouble;
    }

    public string ClubId { get; private set; }
    public string ClubName { get; private set; }
    public string InviteeId { get; private set; }
    public string InviteeName { get; private set; }
    public string SenderId { get; private set; }
    public string SenderName { get; private set; }
    public long SentTimestamp { get; private set; }

    public override string ToString()
    {
        return SenderName + "[" + SenderId + "] Invited +" + InviteeName + "[" + InviteeId + "] to join Club " + ClubName + "[" + ClubId + "] at " + SentTimestamp;
    }
}
