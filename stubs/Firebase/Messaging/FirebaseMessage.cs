// Stand-in for Firebase's Firebase.Messaging.FirebaseMessage: a push message's data and whether the user opened the
// app through it.
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public bool NotificationOpened { get; set; }
    }
}
