// Stand-in for Firebase's Firebase.Database.ServerValue: the placeholder that a write turns into the server's time
// in ms (the stand-in also does so for the string "ServerValue.Timestamp", which the client writes).
using System.Collections.Generic;

namespace Firebase.Database
{
    public static class ServerValue
    {
        public static readonly object Timestamp = new Dictionary<string, object> { { ".sv", "timestamp" } };
    }
}
