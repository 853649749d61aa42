using System.IO;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using Xunit;

// The boot job: a first start reaches the login page, a guest sign-up reaches the main page, and a second start of
// the program signs the same user in silently.
public class BootTests
{
    /// <summary>
    /// The guest signs up in this run; the second start, in its own process, must sign the same
    /// user in without the login page.
    /// </summary>
    [Fact]
    public void FirstStartAsGuestThenSecondStartReachMainPageAsTheSameUser()
    {
        string userId;
        using (GameRun run = new GameRun())
        {
            run.PlayAsGuest();
            // The name is typed as "Wordsmith"; the user is expected to come back lower-cased.
            Assert.Equal("wordsmith", GameRun.User.UserName);
            userId = GameRun.User.UserId;

            // A separate host process on the same data folder, so nothing of this run's memory
            // carries over.
            string log = GameRun.RunHost(run.Data, 300);

            Assert.Contains("[Page] MainPage", log);
            Assert.DoesNotContain("[Page] InitialLoginPage", log);
            Assert.DoesNotContain("[Exception]", log);
            JSONNode users = JSON.Parse(File.ReadAllText(Path.Combine(run.Data, "firebase-database.json")))["users"];
            // The auth file's current user must still be the guest after the second start.
            Assert.Equal(userId, JSON.Parse(File.ReadAllText(Path.Combine(run.Data, "firebase-auth.json")))["CurrentUser"].Value);
            var userIds = new List<string>();
            foreach (var user in users.AsObject) userIds.Add(user.Key);
            // The bots are users in the database too; leaving them out must leave exactly the
            // guest, so the second start created no new user.
            Assert.Equal(new[] { userId }, userIds.Except(AIPlayerManager.Instance.AllBots.Select(bot => bot.UserId)));
        }
    }
}
