// Stand-in for the game's server (its Cloud Functions), plain: the table of the API names the client calls, and the
// handlers of config, users, games and matchmaking (clubs: ClubServer; chat: ChatServer). Each answers with the
// fields the client reads and writes into the database only what the client reads back; no rules beyond that.
// "<p>" below is the database prefix the client sends as ServerId.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Functions
{
    internal static class GameServer
    {
        static readonly Dictionary<string, Func<ServerRequest, object>> api = new Dictionary<string, Func<ServerRequest, object>>
        {
            { "GetConfigList", GetConfigList },
            { "UpdateUserName", UpdateUserName },
            { "UpdateUserAndGameState", UpdateUserAndGameState },
            { "ArchiveGame", ArchiveGame },
            { "RejectGame", RejectGame },
            { "ClaimMatchmakingGame", ClaimMatchmakingGame },
            { "DidStartPlaysomeoneNewGameAgainst", r => null },
            { "NudgeGame", Timestamp },
            { "AnnounceFBConnect", Timestamp },
            { "SubmitFeedback", SubmitFeedback },
            { "CreateNewClub", ClubServer.CreateNewClub },
            { "SearchForClubs", ClubServer.SearchForClubs },
            { "RequestJoinClub", ClubServer.RequestJoinClub },
            { "ApproveClubJoinRequest", ClubServer.ApproveClubJoinRequest },
            { "RejectClubJoinRequest", ClubServer.RejectClubJoinRequest },
            { "SendClubInvite", ClubServer.SendClubInvite },
            { "AcceptInvite", ClubServer.AcceptInvite },
            { "DeclineInvite", ClubServer.DeclineInvite },
            { "KickPlayer", ClubServer.KickPlayer },
            { "LeaveClub", ClubServer.LeaveClub },
            { "DisbandClub", ClubServer.DisbandClub },
            { "SetNewLeader", ClubServer.SetNewLeader },
            { "UpdateUserStatus", ClubServer.UpdateUserStatus },
            { "UpdateClubDetails", ClubServer.UpdateClubDetails },
            { "SendChatToUser", ChatServer.SendChatToUser },
            { "SendChatToClub", ChatServer.SendChatToClub },
        };

        /// <summary>Runs a function: its answer, or a fault with a FunctionsException (an unexpected error of the
        /// server stand-in is logged and answered "INTERNAL").</summary>
        public static Task<HttpsCallableResult> Call(string name, object data)
        {
            try
            {
                if (!api.TryGetValue(name, out Func<ServerRequest, object> handler)) throw new FunctionsException("NOT_FOUND");
                var request = new ServerRequest(data);
                object result = handler(request);
                request.Commit();
                return Task.FromResult(new HttpsCallableResult(result));
            }
            catch (FunctionsException e)
            {
                return Task.FromException<HttpsCallableResult>(e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return Task.FromException<HttpsCallableResult>(new FunctionsException("INTERNAL"));
            }
        }

        /// <summary>ConfigListJSON: the JSON array of the keys under <p>/ConfigVersions; ServerTime: now in ms.</summary>
        static object GetConfigList(ServerRequest r)
        {
            IEnumerable<string> keys = JsonTree.SortedKeys(r.ReadNode(r.Prefix, "ConfigVersions")).Select(k => JsonTree.Write(k));
            return new Dictionary<object, object>
            {
                { "ConfigListJSON", "[" + string.Join(",", keys) + "]" },
                { "ServerTime", r.Now.ToString() },
            };
        }

        /// <summary>The caller's names in /users/<uid>.</summary>
        static object UpdateUserName(ServerRequest r)
        {
            r.Write(r.Text("UserName"), "users", r.Caller, "userName");
            r.Write(r.Text("DisplayName"), "users", r.Caller, "displayName");
            return null;
        }

        /// <summary>Saves the caller's UserDetail/UserSummary under <p>/UserStates, and a game (GameId "NEW" gets a new
        /// id, written into it) under <p>/UserGameStates/<player>/GameDetail|GameSummary for both players, plus its
        /// MatchmakingData as <p>/MatchmakingQueue/<id>. Answers {GameId} for a game, else {}.</summary>
        static object UpdateUserAndGameState(ServerRequest r)
        {
            var result = new Dictionary<object, object>();
            if (r.Node("UserDetail") != null)
            {
                r.Write(r.Node("UserDetail"), r.Prefix, "UserStates", "UserDetail", r.Caller);
                r.Write(r.Node("UserSummary"), r.Prefix, "UserStates", "UserSummary", r.Caller);
            }
            string gameId = r.Text("GameId");
            if (gameId != null)
            {
                if (gameId == "NEW") gameId = r.NewKey();
                Dictionary<string, object> detail = r.Node("GameDetail");
                Dictionary<string, object> summary = r.Node("GameSummary");
                detail["GameId"] = gameId;
                summary["GameId"] = gameId;
                foreach (string player in Players(summary)) WriteGame(r, player, gameId, detail, summary);
                if (r.Node("MatchmakingData") != null) r.Write(r.Node("MatchmakingData"), r.Prefix, "MatchmakingQueue", gameId);
                result["GameId"] = gameId;
            }
            return result;
        }

        static IEnumerable<string> Players(Dictionary<string, object> game)
        {
            return new[] { ServerRequest.Field(game, "P1User") as string, ServerRequest.Field(game, "P2User") as string }
                .Where(id => !string.IsNullOrEmpty(id)).Distinct();
        }

        static void WriteGame(ServerRequest r, string player, string gameId, object detail, object summary)
        {
            r.Write(detail, r.Prefix, "UserGameStates", player, "GameDetail", gameId);
            r.Write(summary, r.Prefix, "UserGameStates", player, "GameSummary", gameId);
        }

        /// <summary>Takes the game off the caller's list.</summary>
        static object ArchiveGame(ServerRequest r)
        {
            WriteGame(r, r.Caller, r.Text("GameId"), null, null);
            return null;
        }

        /// <summary>The caller turns the game down: it ends as "Rejected" for both players (with a new GameGuid, so the
        /// clients take the change).</summary>
        static object RejectGame(ServerRequest r)
        {
            string gameId = r.Text("GameId");
            string guid = Guid.NewGuid().ToString();
            foreach (string player in Players(r.ReadNode(r.Prefix, "UserGameStates", r.Caller, "GameSummary", gameId)))
            {
                foreach (string part in new[] { "GameDetail", "GameSummary" })
                {
                    if (!(r.Read(r.Prefix, "UserGameStates", player, part, gameId) is Dictionary<string, object> game)) continue;
                    game["WinLossStatus"] = "Rejected";
                    game["GameGuid"] = guid;
                    r.Write(game, r.Prefix, "UserGameStates", player, part, gameId);
                }
            }
            return null;
        }

        /// <summary>The caller takes the place of the opponent its creator is waiting for (the player who is not the
        /// queue entry's UserId): the entry goes, the game is written for both players (and leaves the placeholder's
        /// list). Answers {DetailsJson, SummaryJson}; fails "NotMatchmakingGame" when the entry is gone.</summary>
        static object ClaimMatchmakingGame(ServerRequest r)
        {
            string gameId = r.Text("GameId");
            var creator = ServerRequest.Field(r.ReadNode(r.Prefix, "MatchmakingQueue", gameId), "UserId") as string;
            Dictionary<string, object> detail = creator == null ? null : r.Read(r.Prefix, "UserGameStates", creator, "GameDetail", gameId) as Dictionary<string, object>;
            Dictionary<string, object> summary = creator == null ? null : r.Read(r.Prefix, "UserGameStates", creator, "GameSummary", gameId) as Dictionary<string, object>;
            if (detail == null || summary == null) throw new FunctionsException("NotMatchmakingGame");

            string slot = (string)ServerRequest.Field(summary, "P1User") == creator ? "2" : "1";
            var waitingFor = ServerRequest.Field(summary, "P" + slot + "User") as string;
            foreach (Dictionary<string, object> player in new[] { (Dictionary<string, object>)detail["Player" + slot], (Dictionary<string, object>)summary["P" + slot] })
            {
                player["UserId"] = r.Caller;
                player["Name"] = r.Text("Name");
            }
            detail["P" + slot + "User"] = r.Caller;
            summary["P" + slot + "User"] = r.Caller;

            r.Write(null, r.Prefix, "MatchmakingQueue", gameId);
            if (!string.IsNullOrEmpty(waitingFor)) WriteGame(r, waitingFor, gameId, null, null);
            WriteGame(r, creator, gameId, detail, summary);
            WriteGame(r, r.Caller, gameId, detail, summary);
            return new Dictionary<object, object>
            {
                { "DetailsJson", JsonTree.Write(detail) },
                { "SummaryJson", JsonTree.Write(summary) },
            };
        }

        /// <summary>{TS}: the server's time in ms (NudgeGame, AnnounceFBConnect; there is no push service to tell).</summary>
        static object Timestamp(ServerRequest r)
        {
            return new Dictionary<object, object> { { "TS", r.Now } };
        }

        /// <summary>Keeps the feedback under <p>/Feedback/<new key>: the sender's id and the fields sent.</summary>
        static object SubmitFeedback(ServerRequest r)
        {
            var feedback = new Dictionary<string, object> { { "UserId", r.Caller } };
            foreach (string field in new[] { "UserName", "Email", "Feedback", "GameId" })
                if (r.Text(field) != null) feedback[field] = r.Text(field);
            r.Write(feedback, r.Prefix, "Feedback", r.NewKey());
            return null;
        }
    }
}
