// Stand-in for the Facebook SDK for Unity (a sign-in service): there is no Facebook here. Nobody is logged in: a login
// answers cancelled and the Graph API answers an error. Only a test's own call to SetStandInAccount gives a Facebook
// user; a login then logs that user in (the access token is the user id), and the Graph API answers "/me" (id and
// name; no picture) and "/me/friends" from that account. Callbacks are called at once.
using System.Collections.Generic;
using SimpleJSON;

namespace Facebook.Unity
{
    public static class FB
    {
        static string accountUserId;
        static string accountName;
        static List<string> accountFriendIds;

        /// <summary>Not in the SDK: the Facebook account the next login logs in (a test's own call); until then nobody
        /// is logged in.</summary>
        public static void SetStandInAccount(string userId, string name, List<string> friendUserIds)
        {
            AccessToken.CurrentAccessToken = null;
            accountUserId = userId;
            accountName = name;
            accountFriendIds = friendUserIds;
        }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete)
        {
            onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (accountUserId == null)
            {
                callback(new Result(null, true, null));
                return;
            }
            AccessToken.CurrentAccessToken = new AccessToken(accountUserId, accountUserId);
            callback(new Result(null, false, null));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            if (!IsLoggedIn)
            {
                callback(new Result("Not logged in", false, null));
                return;
            }

            string path = query.Split('?')[0];
            JSONObject response = new JSONObject();
            if (path == "/me")
            {
                response["id"] = accountUserId;
                response["name"] = accountName;
            }
            else if (path == "/me/friends")
            {
                JSONArray data = new JSONArray();
                foreach (string friendId in accountFriendIds)
                {
                    JSONObject friend = new JSONObject();
                    friend["id"] = friendId;
                    data.Add(friend);
                }
                response["data"] = data;
            }
            else
            {
                callback(new Result("Unknown path " + path, false, null));
                return;
            }
            callback(new Result(null, false, response.ToString()));
        }

        class Result : ILoginResult, IGraphResult
        {
            public Result(string error, bool cancelled, string rawResult)
            {
                Error = error;
                Cancelled = cancelled;
                RawResult = rawResult;
            }

            public string Error { get; private set; }
            public bool Cancelled { get; private set; }
            public string RawResult { get; private set; }
        }
    }
}
