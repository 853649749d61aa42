// Stand-in for the game's server, plain: the club functions (see GameServer). The database as the club pages read
// it, under <p>/: Clubs/<clubId> {Name, Description, Icon, Type, Leader, PendingRequests, Members/<uid> {UserName,
// Role, TimestampJoined}}, ClubMembership/<uid>/<clubId>, ClubRequests/<key> {ClubId, UserId, UserName, Timestamp,
// State} and ClubInvites/<key> {ClubId, ClubName, UserId, UserName, SenderId, SenderName, Timestamp}. Failures
// carry the client's ClubRequestStatusCode names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Functions
{
    internal static class ClubServer
    {
        static Dictionary<string, object> Club(ServerRequest r, string clubId)
        {
            return r.Read(r.Prefix, "Clubs", clubId) as Dictionary<string, object> ?? throw new FunctionsException("NoClubWithThatIdFailure");
        }

        static Dictionary<string, object> Members(Dictionary<string, object> club)
        {
            return ServerRequest.Field(club, "Members") as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        static void AddMember(ServerRequest r, string clubId, string userId, string role)
        {
            var member = new Dictionary<string, object>
            {
                { "UserName", r.UserName(userId) },
                { "Role", role },
                { "TimestampJoined", r.Now },
            };
            r.Write(member, r.Prefix, "Clubs", clubId, "Members", userId);
            r.Write(true, r.Prefix, "ClubMembership", userId, clubId);
        }

        /// <summary>Takes a member out; a club that has no member left goes.</summary>
        static void RemoveMember(ServerRequest r, string clubId, string userId)
        {
            if (Members(Club(r, clubId)).Keys.All(id => id == userId))
            {
                Disband(r, clubId);
                return;
            }
            r.Write(null, r.Prefix, "Clubs", clubId, "Members", userId);
            r.Write(null, r.Prefix, "ClubMembership", userId, clubId);
        }

        static void Disband(ServerRequest r, string clubId)
        {
            foreach (string member in Members(Club(r, clubId)).Keys) r.Write(null, r.Prefix, "ClubMembership", member, clubId);
            r.Write(null, r.Prefix, "Clubs", clubId);
            foreach (string key in Entries(r, "ClubRequests", clubId, null)) r.Write(null, r.Prefix, "ClubRequests", key);
            foreach (string key in Entries(r, "ClubInvites", clubId, null)) r.Write(null, r.Prefix, "ClubInvites", key);
        }

        /// <summary>The keys of the ClubRequests/ClubInvites entries of a club (and of a user, when given).</summary>
        static List<string> Entries(ServerRequest r, string table, string clubId, string userId)
        {
            return r.ReadNode(r.Prefix, table)
                .Where(kvp => ServerRequest.Field((Dictionary<string, object>)kvp.Value, "ClubId") as string == clubId
                    && (userId == null || ServerRequest.Field((Dictionary<string, object>)kvp.Value, "UserId") as string == userId))
                .Select(kvp => kvp.Key).ToList();
        }

        static void SetPendingRequests(ServerRequest r, string clubId, Dictionary<string, object> club, int change)
        {
            long pending = ServerRequest.Field(club, "PendingRequests") is long n ? n : 0;
            r.Write(Math.Max(0, pending + change), r.Prefix, "Clubs", clubId, "PendingRequests");
        }

        /// <summary>A new club with the caller as its leader; answers the club's id.</summary>
        public static object CreateNewClub(ServerRequest r)
        {
            string clubId = r.NewKey();
            var club = new Dictionary<string, object>
            {
                { "Name", r.Text("ClubName") },
                { "Description", r.Text("ClubDescription") },
                { "Icon", r.Text("ClubIcon") },
                { "Type", r.Text("ClubType") },
                { "Leader", r.Caller },
                { "PendingRequests", 0L },
            };
            r.Write(club, r.Prefix, "Clubs", clubId);
            AddMember(r, clubId, r.Caller, "Leader");
            return clubId;
        }

        /// <summary>The clubs whose name holds the search string (any case): [{clubId: {Name, Description, Icon, Type}}].</summary>
        public static object SearchForClubs(ServerRequest r)
        {
            string search = r.Text("SearchString") ?? string.Empty;
            var found = new List<object>();
            Dictionary<string, object> clubs = r.ReadNode(r.Prefix, "Clubs");
            foreach (string clubId in JsonTree.SortedKeys(clubs))
            {
                var club = (Dictionary<string, object>)clubs[clubId];
                var name = ServerRequest.Field(club, "Name") as string ?? string.Empty;
                if (name.IndexOf(search, StringComparison.OrdinalIgnoreCase) < 0) continue;
                var summary = new Dictionary<object, object>();
                foreach (string key in new[] { "Name", "Description", "Icon", "Type" }) summary[key] = ServerRequest.Field(club, key);
                found.Add(new Dictionary<object, object> { { clubId, summary } });
            }
            return found;
        }

        /// <summary>An open club takes the caller in ("JoinedClubSuccess"); an invite-only one gets a pending request
        /// ("JoinRequestSentSuccess").</summary>
        public static object RequestJoinClub(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            Dictionary<string, object> club = Club(r, clubId);
            if (ServerRequest.Field(club, "Type") as string == "Open")
            {
                AddMember(r, clubId, r.Caller, "Member");
                return "JoinedClubSuccess";
            }
            var request = new Dictionary<string, object>
            {
                { "ClubId", clubId },
                { "UserId", r.Caller },
                { "UserName", r.UserName(r.Caller) },
                { "Timestamp", r.Now },
                { "State", "Pending" },
            };
            r.Write(request, r.Prefix, "ClubRequests", r.NewKey());
            SetPendingRequests(r, clubId, club, 1);
            return "JoinRequestSentSuccess";
        }

        public static object ApproveClubJoinRequest(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            Dictionary<string, object> club = Club(r, clubId);
            List<string> requests = Entries(r, "ClubRequests", clubId, r.Text("RequesterId"));
            int pending = requests.Count(key => r.Read(r.Prefix, "ClubRequests", key, "State") as string != "Rejected");
            foreach (string key in requests) r.Write(null, r.Prefix, "ClubRequests", key);
            SetPendingRequests(r, clubId, club, -pending);
            AddMember(r, clubId, r.Text("RequesterId"), "Member");
            return null;
        }

        /// <summary>The request stays, as rejected (the club's officers still see it).</summary>
        public static object RejectClubJoinRequest(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            Dictionary<string, object> club = Club(r, clubId);
            List<string> requests = Entries(r, "ClubRequests", clubId, r.Text("RequesterId"))
                .Where(key => r.Read(r.Prefix, "ClubRequests", key, "State") as string != "Rejected").ToList();
            foreach (string key in requests) r.Write("Rejected", r.Prefix, "ClubRequests", key, "State");
            SetPendingRequests(r, clubId, club, -requests.Count);
            return null;
        }

        public static object SendClubInvite(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            string invitee = r.Text("InviteeId");
            var invite = new Dictionary<string, object>
            {
                { "ClubId", clubId },
                { "ClubName", ServerRequest.Field(Club(r, clubId), "Name") },
                { "UserId", invitee },
                { "UserName", r.UserName(invitee) },
                { "SenderId", r.Caller },
                { "SenderName", r.UserName(r.Caller) },
                { "Timestamp", r.Now },
            };
            r.Write(invite, r.Prefix, "ClubInvites", r.NewKey());
            return null;
        }

        public static object AcceptInvite(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            Club(r, clubId);
            AddMember(r, clubId, r.Caller, "Member");
            return DeclineInvite(r);
        }

        public static object DeclineInvite(ServerRequest r)
        {
            foreach (string key in Entries(r, "ClubInvites", r.Text("ClubId"), r.Caller)) r.Write(null, r.Prefix, "ClubInvites", key);
            return null;
        }

        public static object KickPlayer(ServerRequest r)
        {
            RemoveMember(r, r.Text("ClubId"), r.Text("TargetUserId"));
            return null;
        }

        /// <summary>A leader who leaves hands the lead on (the club page finds the leader among the members' roles): to
        /// an officer, else to the member longest in the club.</summary>
        public static object LeaveClub(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            Dictionary<string, object> club = Club(r, clubId);
            RemoveMember(r, clubId, r.Caller);
            string successor = Members(club).Where(m => m.Key != r.Caller).Select(m => new { Id = m.Key, Member = (Dictionary<string, object>)m.Value })
                .OrderBy(m => ServerRequest.Field(m.Member, "Role") as string == "Officer" ? 0 : 1)
                .ThenBy(m => Convert.ToDouble(ServerRequest.Field(m.Member, "TimestampJoined"))).Select(m => m.Id).FirstOrDefault();
            if (successor != null && ServerRequest.Field(club, "Leader") as string == r.Caller)
            {
                r.Write("Leader", r.Prefix, "Clubs", clubId, "Members", successor, "Role");
                r.Write(successor, r.Prefix, "Clubs", clubId, "Leader");
            }
            return null;
        }

        public static object DisbandClub(ServerRequest r)
        {
            Disband(r, r.Text("ClubId"));
            return null;
        }

        /// <summary>The new leader takes the role; the old one becomes an officer.</summary>
        public static object SetNewLeader(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            string newLeader = r.Text("NewLeader");
            Dictionary<string, object> club = Club(r, clubId);
            var oldLeader = ServerRequest.Field(club, "Leader") as string;
            if (oldLeader != null && oldLeader != newLeader && Members(club).ContainsKey(oldLeader))
                r.Write("Officer", r.Prefix, "Clubs", clubId, "Members", oldLeader, "Role");
            r.Write("Leader", r.Prefix, "Clubs", clubId, "Members", newLeader, "Role");
            r.Write(newLeader, r.Prefix, "Clubs", clubId, "Leader");
            return null;
        }

        public static object UpdateUserStatus(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            string target = r.Text("TargetUserId");
            if (Members(Club(r, clubId)).ContainsKey(target)) r.Write(r.Text("NewStatus"), r.Prefix, "Clubs", clubId, "Members", target, "Role");
            return null;
        }

        public static object UpdateClubDetails(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            Club(r, clubId);
            r.Write(r.Text("NewClubName"), r.Prefix, "Clubs", clubId, "Name");
            r.Write(r.Text("NewClubDescription"), r.Prefix, "Clubs", clubId, "Description");
            r.Write(r.Text("NewClubIcon"), r.Prefix, "Clubs", clubId, "Icon");
            r.Write(r.Text("NewClubType"), r.Prefix, "Clubs", clubId, "Type");
            return null;
        }
    }
}
