// Stand-in for the game's server, plain: the chat functions (see GameServer). A message {Message, SenderId,
// SenderName, Timestamp} lands under <p>/Chat/<uid>/Messages/Room/<roomId>/<messageId> for the sender and every
// recipient; each recipient also gets Chat/<uid>/UnreadCounts/Room/<roomId>/<messageId> (one child per unread
// message) and Chat/<uid>/Inbox/<messageId> {MessageId, RoomId, Message}. The client does not send the room id:
// a user room is the two user ids in ordinal order joined by "_", a club room is "Club_" + the club id (the client's
// ChatManager.GetRoomIdForUser/GetRoomIdForClub must give the same).
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Functions
{
    internal static class ChatServer
    {
        static string RoomForUsers(string a, string b)
        {
            return string.CompareOrdinal(a, b) < 0 ? a + "_" + b : b + "_" + a;
        }

        static string RoomForClub(string clubId)
        {
            return "Club_" + clubId;
        }

        /// <summary>Answers [messageId, timestamp].</summary>
        public static object SendChatToUser(ServerRequest r)
        {
            string recipient = r.Text("UserId");
            return Send(r, RoomForUsers(r.Caller, recipient), new[] { recipient });
        }

        public static object SendChatToClub(ServerRequest r)
        {
            string clubId = r.Text("ClubId");
            var members = r.ReadNode(r.Prefix, "Clubs", clubId, "Members");
            return Send(r, RoomForClub(clubId), members.Keys);
        }

        static object Send(ServerRequest r, string roomId, IEnumerable<string> recipients)
        {
            string messageId = r.NewKey();
            var message = new Dictionary<string, object>
            {
                { "Message", r.Text("Message") },
                { "SenderId", r.Caller },
                { "SenderName", r.Text("SenderName") },
                { "Timestamp", r.Now },
            };
            r.Write(message, r.Prefix, "Chat", r.Caller, "Messages", "Room", roomId, messageId);
            foreach (string recipient in recipients.Where(id => id != r.Caller))
            {
                r.Write(message, r.Prefix, "Chat", recipient, "Messages", "Room", roomId, messageId);
                r.Write(r.Now, r.Prefix, "Chat", recipient, "UnreadCounts", "Room", roomId, messageId);
                var inbox = new Dictionary<string, object>
                {
                    { "MessageId", messageId },
                    { "RoomId", roomId },
                    { "Message", message },
                };
                r.Write(inbox, r.Prefix, "Chat", recipient, "Inbox", messageId);
            }
            return new List<object> { messageId, r.Now };
        }
    }
}
