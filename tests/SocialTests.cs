/*
 * Runs whole menu flows through GameRun on one data folder, which holds firebase-auth.json,
 * firebase-database.json and PlayerPrefs.json. Each test checks both the UI and those files, read
 * back with SimpleJSON. Tests with several players chain runs. NewUserWithEmail, or a first
 * GameRun, leaves a data folder behind. StartWithoutSavedSignIn deletes only PlayerPrefs.json and
 * starts again on that folder, while new GameRun(data) keeps the saved sign-in. The helpers at the
 * bottom type into named child InputFields and call page handlers directly inside run.Do, then
 * wait with UntilPage or Until before reading the result.
 */
using System.IO;
using System.Linq;
using Facebook.Unity;
using Firebase.Auth;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The social jobs from the program's start: email sign-up and sign-in, finding a user and making a friend, chat with
// a user, clubs. Two players share one device here: a start without the saved sign-in (PlayerPrefs) keeps the
// database and the accounts, and the next player signs up or in.
public class SocialTests
{
    /// <summary>
    /// A first start reaches InitialLoginPage with a Firebase user already present; signing up with
    /// email keeps that user's id and attaches the email to it.
    /// </summary>
    [Fact]
    public void EmailSignUpOnAFirstStartThenASecondStartSignsInWithTheSavedEmail()
    {
        using (GameRun run = new GameRun())
        {
            run.UntilPage(MenuPages.InitialLoginPage);
            // The id before any sign-up; the assertions below require the sign-up to reuse it
            // rather than make a new user.
            string guestId = FirebaseAuth.DefaultInstance.CurrentUser.UserId;
            SignUpWithEmail(run, "Bob@Example.com", "secret1", "Bob");

            Assert.Equal("bob", GameRun.User.UserName);
            Assert.Equal(guestId, GameRun.User.UserId);
            JSONNode account = JSON.Parse(File.ReadAllText(Path.Combine(run.Data, "firebase-auth.json")))["Users"][guestId];
            Assert.Equal("bob@example.com", account["Email"].Value);
            // The auth mode and account saved in PlayerPrefs; the second start below reaches
            // MainPage without passing InitialLoginPage.
            Assert.Equal("Email", PlayerPrefs.GetString(LocalSaveHandler.AUTH_MODE_KEY));
            Assert.Equal("bob@example.com", PlayerPrefs.GetString(LocalSaveHandler.USER_ACCOUNT_KEY));

            // RunHost starts the program again on the same data folder, saved PlayerPrefs
            // included, and returns its log text, which is searched below for page changes and
            // exceptions.
            string log = GameRun.RunHost(run.Data, 300);

            Assert.Contains("[Page] MainPage", log);
            Assert.DoesNotContain("[Page] InitialLoginPage", log);
            Assert.DoesNotContain("[Exception]", log);
            // After the second start, the auth file's current user is still the same id.
            Assert.Equal(guestId, JSON.Parse(File.ReadAllText(Path.Combine(run.Data, "firebase-auth.json")))["CurrentUser"].Value);
        }
    }

    [Fact]
    public void EmailSignUpRefusesATakenEmailAShortPasswordAndABadNameAndOffersAFreeName()
    {
        // Bob's account exists in the data folder, so his email and his name are taken.
        string data = NewUserWithEmail("bob@example.com", "secret1", "Bob", out _);
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            run.UntilPage(MenuPages.InitialLoginPage);
            // Create Account tapped twice: the page is shown twice
            run.Do(() => { InitialLoginPage p = run.Page<InitialLoginPage>(); p.OnCreateAccount(); p.OnCreateAccount(); });
            run.UntilPage(MenuPages.CreateAccountEmailPage);
            CreateAccountEmailPage page = run.Page<CreateAccountEmailPage>();

            // The email is checked when its field is left, before any password is asked for, and
            // the password step stays hidden.
            run.Do(() => { Type(page, "emailField", "bob@example.com"); page.OnUserAccountInputEnded(); });
            Assert.Equal("An account already exists with that email address", Label(page, "statusLabelBad"));
            Assert.False(page.transform.Find("passwordSelection").gameObject.activeSelf);

            run.Do(() => { Type(page, "emailField", "carol@example.com"); page.OnUserAccountInputEnded(); });
            // Three characters is under the minimum of 6; the name step is not shown until a
            // password passes.
            run.Do(() => { Type(page, "passwordField", "abc"); page.OnUserPasswordInputEnded(); });
            Assert.Equal("Password must contain at least 6 characters", Label(page, "statusLabelBad"));
            Assert.False(page.transform.Find("usernameSelection").gameObject.activeSelf);

            run.Do(() => { Type(page, "passwordField", "secret2"); page.OnUserPasswordInputEnded(); });
            // 2 and 19 characters, just outside the 3–16 range the message states.
            foreach (string badName in new[] { "Cy", "Carolinethegreatest" })
            {
                run.Do(() => { Type(page, "usernameField", badName); page.OnUserNameInputChanged(); page.OnSubmitUserName(); });
                Assert.Equal("Username must be between 3 and 16 characters.", Label(page, "statusLabelBad"));
            }

            // A taken name: GetNeededSuffix adds digits until the name is free, and the player may take it
            run.Do(() => { Type(page, "usernameField", "BOB"); page.OnUserNameInputChanged(); page.OnSubmitUserName(); });
            // "BOB" clashes with Bob's stored "bob" regardless of case, and the offer is made in
            // lower case.
            string offer = Label(page, "statusLabelBad");
            Assert.StartsWith("Username already in use, how about bob", offer);
            // Cuts the suggested name out of the message: the text after the fixed prefix, without
            // the trailing question mark.
            string freeName = offer.Substring("Username already in use, how about ".Length).TrimEnd('?');
            Assert.Matches("^bob[0-9]+$", freeName);
            // The suggestion alone does not complete the sign-up; the page stays active.
            Assert.Equal(MenuPages.CreateAccountEmailPage, UIManager.Instance.ActivePageType);

            // Accepting the suggestion signs up under that name and moves on to MainPage.
            run.Do(() => page.AcceptSuggestedSuffix());
            run.UntilPage(MenuPages.MainPage);
            Assert.Equal(freeName, GameRun.User.UserName);
        }
    }

    [Fact]
    public void EmailSignInOnAFirstStartRefusesAnUnknownEmailAndAWrongPasswordThenSignsInWithTheRightOne()
    {
        // bobId is kept so the sign-in below can be shown to restore the same user.
        string data = NewUserWithEmail("bob@example.com", "secret1", "Bob", out string bobId);
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            run.UntilPage(MenuPages.InitialLoginPage);
            // Log In tapped twice: the page is shown twice
            run.Do(() => { InitialLoginPage p = run.Page<InitialLoginPage>(); p.OnLogin(); p.OnLogin(); });
            run.UntilPage(MenuPages.LoginPage);
            LoginPage page = run.Page<LoginPage>();

            run.Do(() => { Type(page, "userAccountField", "nobody@example.com"); page.OnUserAccountInputEnded(); });
            // The field check and the submit word the unknown-email error differently; both are
            // asserted as shown.
            Assert.Equal("No account with that email", Label(page, "statusLabel"));
            run.Do(() => { Type(page, "userPassField", "secret1"); page.OnUserPassInputEnded(); page.OnSubmit(); });
            Assert.Equal("No Account exists with that email", Label(page, "statusLabel"));

            run.Do(() => { Type(page, "userAccountField", "bob@example.com"); page.OnUserAccountInputEnded(); });
            // A wrong password keeps the player on LoginPage and shows the status container.
            run.Do(() => { Type(page, "userPassField", "secret9"); page.OnUserPassInputEnded(); page.OnSubmit(); });
            Assert.Equal("Incorrect Password", Label(page, "statusLabel"));
            Assert.True(page.transform.Find("statusContainer").gameObject.activeSelf);
            Assert.Equal(MenuPages.LoginPage, UIManager.Instance.ActivePageType);

            run.Do(() => { Type(page, "userPassField", "secret1"); page.OnUserPassInputEnded(); page.OnSubmit(); });
            run.UntilPage(MenuPages.MainPage);
            // The sign-in returns Bob's original id from NewUserWithEmail, not a new user.
            Assert.Equal(bobId, GameRun.User.UserId);
            Assert.Equal("bob", GameRun.User.UserName);
            Assert.Equal("bob@example.com", PlayerPrefs.GetString(LocalSaveHandler.USER_ACCOUNT_KEY));
        }
    }

    [Fact]
    public void UsernameSearchRefusesAnUnknownNameAndYourOwnFindsAUserAndAWordPlayedWithThemMakesThemAFriend()
    {
        string data = NewUserWithEmail("bob@example.com", "secret1", "Bob", out string bobId);
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            // Alice plays as a guest on the device where Bob signed up; Bob's account and summary
            // stay in the database.
            SignUpAsGuest(run, "Alice");
            MainPage main = run.Page<MainPage>();
            // true includes inactive components, so the search element is found before the search
            // button shows it.
            UsernameSearchElement search = main.GetComponentInChildren<UsernameSearchElement>(true);
            // An unknown name and one's own name in another case each end in an InformationPopup
            // with its own title, and the player stays on MainPage.
            foreach (var nameAndTitle in new[] { ("nobody", "Not found!"), ("ALICE", "That's you!") })
            {
                run.Do(() => { main.OnSearchUsernameButton(); Type(search, "usernameField", nameAndTitle.Item1); search.OnSearchButton(); });
                run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.InformationPopup), "the search's answer");
                InformationPopup popup = UIManager.Instance.GetActivePopup(MenuPopups.InformationPopup).GetComponent<InformationPopup>();
                Assert.Equal(nameAndTitle.Item2, Label(popup, "nonHelpBg/Title"));
                Assert.Equal(MenuPages.MainPage, UIManager.Instance.ActivePageType);
                // The popup is closed so that the next search's Until waits for a fresh popup
                // instead of passing on this one.
                run.Do(() => popup.Close());
            }

            LobbyPage lobby = SearchUser(run, "Bob");
            // The lobby shows the name as typed at sign-up, "Bob", while the stored UserName is
            // "bob".
            Assert.Equal("Bob", Label(lobby, "p2NameText"));
            StartGameAndPlayAWord(run, lobby);
            // Bob is in Alice's friend list once a word has been played in a game against him.
            Assert.Contains(bobId, GameRun.User.friendList);

            run.Do(() => run.Page<InGamePage>().OnBackButton());
            run.UntilPage(MenuPages.MainPage);
            run.Do(() => run.Page<MainPage>().GetComponentInChildren<UIBottomTabBar>().OnFriendsButton());
            run.UntilPage(MenuPages.FriendsPage);
            FriendsPage friends = run.Page<FriendsPage>();
            // Friend names are shown upper-case, and the count label matches the one friend.
            Assert.Equal(new[] { "BOB" }, FriendNames(friends, "allFriendsContainerGo"));
            Assert.Equal("1", Label(friends, "friendCount"));

            // "BO" keeps Bob in the search list; "al" matches no friend, and the Until waits for
            // the list to empty.
            run.Do(() => { Type(friends, "searchField", "BO"); friends.OnInputValueChanged(); });
            Assert.Equal(new[] { "BOB" }, FriendNames(friends, "searchContainer"));
            run.Do(() => { Type(friends, "searchField", "al"); friends.OnInputValueChanged(); });
            run.Until(() => FriendNames(friends, "searchContainer").Length == 0, "no friend named al");
        }
        // new GameRun(data) keeps PlayerPrefs, so Alice is signed back in, and her friend list is
        // read back from what was saved.
        using (GameRun run = new GameRun(data))
        {
            run.UntilPage(MenuPages.MainPage);
            Assert.Equal(new[] { bobId }, GameRun.User.friendList);
        }
    }

    [Fact]
    public void AFacebookFriendWhoConnectedBeforeShowsOnTheFriendsPageOnceThePlayerConnects()
    {
        string data;
        string fayId;
        using (GameRun run = new GameRun())
        {
            data = run.Data;
            SignUpAsGuest(run, "Fay");
            fayId = GameRun.User.UserId;
            // Fay connects with Facebook id 1001, whose friends list holds 1002, Gus's id below.
            ConnectFacebook(run, "1001", "Fay Book", "1002");
            // Her summary, where Facebook friends look her up, holds her Facebook id from now on
            run.Until(() => Database(data)["local"]["UserStates"]["UserSummary"][fayId]["FBID"].Value == "1001", "Fay's Facebook id saved");
        }
        // Gus starts on the same data folder without Fay's saved sign-in.
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            SignUpAsGuest(run, "Gus");
            // Gus's Facebook account, 1002, lists 1001 as a friend; Fay is found through the FBID
            // saved in her summary.
            FriendsPage friends = ConnectFacebook(run, "1002", "Gus Book", "1001");
            // Fay arrives on the page only after the connect, so the names are read after this
            // wait.
            run.Until(() => FriendNames(friends, "allFriendsContainerGo").Length > 0, "Fay on the friends page");
            // Fay is shown by her Facebook name, upper-cased, not by her game name.
            Assert.Equal(new[] { "FAY BOOK" }, FriendNames(friends, "allFriendsContainerGo"));
            Assert.True(GameRun.User.IsFbFriend(fayId));
        }
    }

    [Fact]
    public void ChatWithAUserLandsInTheRoomAndGivesTheOtherAnUnreadBadge()
    {
        string data = NewUserWithEmail("bob@example.com", "secret1", "Bob", out string bobId);
        string aliceId;
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            SignUpAsGuest(run, "Alice");
            aliceId = GameRun.User.UserId;
            StartGameAndPlayAWord(run, SearchUser(run, "Bob"));
            // The chat is opened from the game against Bob, so its other user is Bob.
            run.Do(() => run.Page<InGamePage>().OnChatPage());
            run.UntilPage(MenuPages.UserChatPage);
            UserChatPage chat = run.Page<UserChatPage>();
            Assert.Equal(bobId, chat.otherUserId);
            // The input's text is set in code, then OnSend posts it.
            run.Do(() => { chat.GetComponentInChildren<ChatInputFieldPro>(true).text = "Hi Bob!"; chat.OnSend(); });
            Assert.Equal(new[] { "Hi Bob!" }, MessageTexts(chat, "messagesContainer"));

            // The room key is computed while Alice is signed in; the same key is checked under
            // both users' chat records.
            string room = ChatManager.GetRoomIdForUser(bobId);
            JSONNode chats = Database(run.Data)["local"]["Chat"];
            foreach (string userId in new[] { aliceId, bobId })
                Assert.Equal("Hi Bob!", Children(chats[userId]["Messages"]["Room"][room]).Single()["Message"].Value);
            // Only Bob, the receiver, has an unread entry for the room.
            Assert.Single(Children(chats[bobId]["UnreadCounts"]["Room"][room]));
        }
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            // Without a saved sign-in, the device's guest account (Alice's) is offered first;
            // declining it leads to Bob's email sign-in.
            NewAccountInsteadOfTheFoundOne(run);
            SignInWithEmail(run, "bob@example.com", "secret1");
            Assert.Equal(1, GameRun.User.ChatManager.GetUnreadCountForUser(aliceId));
            // The first game cell with an id is the game Alice started.
            UIMainPageGames game = run.Page<MainPage>().GetComponentsInChildren<UIMainPageGames>().First(cell => cell.GetGameId() != null);
            Assert.True(game.IsGameWithUser(aliceId));
            Assert.True(game.transform.Find("unreadBadge").gameObject.activeSelf);
            Assert.Equal("1", Label(game, "unreadCount"));

            // Bob takes the game up and opens its chat: the message is there, and read
            run.Do(() => game.OnTap());
            // The game is new to Bob, so tapping it asks him to accept before the lobby opens.
            run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.AcceptRejectGamePopup), "the new game's popup");
            run.Do(() => UIManager.Instance.GetActivePopup(MenuPopups.AcceptRejectGamePopup).GetComponent<AcceptRejectGamePopup>().OnAccept());
            run.UntilPage(MenuPages.LobbyPage);
            run.Do(() => run.Page<LobbyPage>().OnStart());
            run.UntilPage(MenuPages.InGamePage);
            run.Do(() => run.Page<InGamePage>().OnChatPage());
            run.UntilPage(MenuPages.UserChatPage);
            // The messages load after the page opens, so they are awaited before being compared.
            run.Until(() => MessageTexts(run.Page<UserChatPage>(), "messagesContainer").Length > 0, "the messages");
            Assert.Equal(new[] { "Hi Bob!" }, MessageTexts(run.Page<UserChatPage>(), "messagesContainer"));
            // Opening the room clears the unread count in memory and deletes Bob's unread entry
            // for the room in the database.
            Assert.Equal(0, GameRun.User.ChatManager.GetUnreadCountForUser(aliceId));
            Assert.True(Database(run.Data)["local"]["Chat"][bobId]["UnreadCounts"]["Room"][ChatManager.GetRoomIdForUser(aliceId)] == null);
        }
    }

    [Fact]
    public void CreateAClubAnotherUserJoinsItAndChatsInTheClubRoomAndTheLeaderWhoLeavesHandsTheClubOn()
    {
        string data;
        string carolId;
        string daveId;
        string clubId;
        using (GameRun run = new GameRun())
        {
            data = run.Data;
            SignUpWithEmail(run, "carol@example.com", "secret1", "Carol");
            carolId = GameRun.User.UserId;
            ClubPage clubs = OpenClubs(run);
            // CreateClub picks the club type by index, 0 for Open.
            CreateClub(run, clubs, "Wordies", ClubType.Open);

            ClubDetails club = GameRun.User.ClubManager.GetUserAffiliatedClubs().Single();
            clubId = club.ClubId;
            Assert.Equal("Wordies", club.DisplayName);
            Assert.Equal(ClubMembershipLevel.Leader, club.GetMemberRoleById(carolId));
            MyClubsPage myClub = clubs.GetComponentInChildren<MyClubsPage>();
            Assert.Equal("Wordies", Label(myClub, "clubInfo/clubName"));
            // MemberNames sorts the names, so this compares the member set, not the order shown.
            Assert.Equal(new[] { "carol" }, MemberNames(myClub));
        }
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            SignUpWithEmail(run, "dave@example.com", "secret1", "Dave");
            daveId = GameRun.User.UserId;
            // "word" is part of the name; FindClub requires that exactly one club is found.
            GuestClubPage guest = FindClub(run, OpenClubs(run), "word", "Wordies");
            // A guest sees Carol under the leader header, empty officer and member sections, and a
            // join row, with no requests or invite rows.
            Assert.Equal(new[] { "leaderHeader", "carol", "officerHeader", "memberHeader", "joinHeader" }, ListRows(guest));
            // Joining an Open club makes Dave a member at once, with no request.
            run.Do(() => guest.OnJoinTapped());

            ClubDetails club = GameRun.User.ClubManager.GetUserAffiliatedClubs().Single();
            Assert.Equal(clubId, club.ClubId);
            Assert.Equal(ClubMembershipLevel.Member, club.GetMemberRoleById(daveId));
            Assert.Equal(2, club.Members.Count);

            ClubPage clubs = run.Page<ClubPage>();
            run.Do(() => clubs.OnTapChat());
            ClubChatPage chat = clubs.GetComponentInChildren<ClubChatPage>();
            run.Do(() => { chat.GetComponentInChildren<ChatInputField>(true).text = "Hello club"; chat.OnSend(); });
            // Club messages sit under chatContentLayer, where the user chat's messages sit under
            // messagesContainer.
            Assert.Equal(new[] { "Hello club" }, MessageTexts(chat, "chatContentLayer"));

            JSONNode chats = Database(run.Data)["local"]["Chat"];
            string room = ChatManager.GetRoomIdForClub(clubId);
            foreach (string userId in new[] { carolId, daveId })
                Assert.Equal("Hello club", Children(chats[userId]["Messages"]["Room"][room]).Single()["Message"].Value);
            // Only Carol, who did not send, has an unread entry in the club room.
            Assert.Single(Children(chats[carolId]["UnreadCounts"]["Room"][room]));
        }
        // The leader makes Dave an officer, then leaves through her own cell's options; the club stays with Dave as its leader
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            SignInWithEmail(run, "carol@example.com", "secret1");
            MyClubsPage myClub = OpenMyClub(run);
            // A leader's list has requests and invite sections where the guest's list has a join
            // row.
            Assert.Equal(new[] { "leaderHeader", "carol", "officerHeader", "memberHeader", "dave", "requestsHeader", "inviteHeader" }, ListRows(myClub));
            run.Do(() => myClub.GetComponentsInChildren<ClubMemberCell>().Single(cell => Label(cell, "memberName") == "dave").OnAdminTapped());
            run.Do(() => run.Popup<MemberDetailsPopup>(MenuPopups.ClubMemberPopup).OnPromote());
            // The list is read again after the promotion, taking the last MyClubsPage under
            // ClubPage instead of the earlier reference.
            myClub = run.Page<ClubPage>().GetComponentsInChildren<MyClubsPage>().Last();
            Assert.Equal(new[] { "leaderHeader", "carol", "officerHeader", "dave", "memberHeader", "requestsHeader", "inviteHeader" }, ListRows(myClub));
            run.Do(() => myClub.GetComponentsInChildren<ClubMemberCell>().Single(cell => Label(cell, "memberName") == "carol").OnAdminTapped());
            run.Do(() => run.Popup<MemberDetailsPopup>(MenuPopups.ClubMemberPopup).OnLeave());
            // Leaving is awaited through the user's club list going empty.
            run.Until(() => GameRun.User.ClubManager.GetUserAffiliatedClubs().Count == 0, "the club left");
            JSONNode left = Database(run.Data)["local"]["Clubs"][clubId];
            Assert.Equal(daveId, left["Leader"].Value);
            // After Carol leaves, one member remains, whose saved role is Leader.
            Assert.Equal(new[] { "Leader" }, Children(left["Members"]).Select(member => member["Role"].Value));
        }
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            SignInWithEmail(run, "dave@example.com", "secret1");
            MyClubsPage myClub = OpenMyClub(run);
            // Dave now sees himself as the club's only member.
            Assert.Equal(new[] { "dave" }, MemberNames(myClub));
            Assert.Equal(ClubMembershipLevel.Leader, GameRun.User.ClubManager.GetUserAffiliatedClubs().Single().GetMemberRoleById(daveId));
        }
    }

    [Fact]
    public void JoiningAnInviteOnlyClubSendsARequestAndAShortClubNameIsRefused()
    {
        string data;
        string clubId;
        using (GameRun run = new GameRun())
        {
            data = run.Data;
            SignUpAsGuest(run, "Carol");
            ClubPage clubs = OpenClubs(run);
            run.Do(() => clubs.OnTapCreate());
            CreateEditClubPage create = clubs.GetComponentInChildren<CreateEditClubPage>();
            // Two characters is one short of the minimum of three; entering the name opens an
            // InformationPopup at once.
            run.Do(() => { Type(create, "nameInput", "Wo"); create.OnNameEntered("Wo"); });
            InformationPopup popup = UIManager.Instance.GetActivePopup(MenuPopups.InformationPopup).GetComponent<InformationPopup>();
            Assert.Equal("Your club name must be at least 3 characters!", Label(popup, "nonHelpBg/Information"));
            // With the popup closed, creating anyway makes no club.
            run.Do(() => { popup.Close(); Type(create, "descriptionInput", "We love words"); create.OnDescriptionEntered("We love words"); create.OnCreateTapped(); });
            Assert.Empty(GameRun.User.ClubManager.GetUserAffiliatedClubs());

            // CreateClub maps InviteOnly to index 1.
            CreateClub(run, clubs, "Secret Society", ClubType.InviteOnly);
            clubId = GameRun.User.ClubManager.GetUserAffiliatedClubs().Single().ClubId;
        }
        using (GameRun run = StartWithoutSavedSignIn(data))
        {
            // Carol played as a guest, so her account is offered first on this start; declining it
            // lets Dave make a new guest.
            NewAccountInsteadOfTheFoundOne(run);
            SignUpAsGuest(run, "Dave");
            string daveId = GameRun.User.UserId;
            GuestClubPage guest = FindClub(run, OpenClubs(run), "secret", "Secret Society");
            run.Do(() => guest.OnJoinTapped());

            // For an invite-only club, Join sends a request: the page reports it as sent, disables
            // the button and leaves Dave out of the club.
            Assert.Equal("Request to join already sent", Label(guest, "joinMainText"));
            Assert.False(guest.transform.Find("joinBtn").GetComponent<Button>().interactable);
            Assert.Empty(GameRun.User.ClubManager.GetUserAffiliatedClubs());
            Assert.True(GameRun.User.ClubManager.HasRequestForClub(clubId));
            // Single requires exactly one request in the whole ClubRequests table.
            JSONNode request = Children(Database(run.Data)["local"]["ClubRequests"]).Single();
            Assert.Equal(daveId, request["UserId"].Value);
            Assert.Equal("Pending", request["State"].Value);
            // The club's pending request count goes from none to 1.
            Assert.Equal(1, Database(run.Data)["local"]["Clubs"][clubId]["PendingRequests"].AsInt);
        }
    }

    // ---- the player's steps ----

    static void Type(Component page, string field, string text)
    {
        // Sets the text in code, which does not run the page's input handlers, so every caller
        // calls the page's handler itself afterwards.
        page.transform.Find(field).GetComponent<InputField>().text = text;
    }

    static string Label(Component holder, string path)
    {
        // The path is relative to the holder; a missing child makes GetComponent be called on
        // null, which throws and fails the test.
        return holder.transform.Find(path).GetComponent<Text>().text;
    }

    static string[] MessageTexts(Component page, string container)
    {
        // Takes the first TextMeshProUGUI of each ChatMessageBox under the container, in hierarchy
        // order.
        return page.transform.Find(container).GetComponentsInChildren<ChatMessageBox>()
            .Select(box => box.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
    }

    static string[] MemberNames(MyClubsPage page)
    {
        // Sorted, so the result does not depend on the order in which the cells were added.
        return page.GetComponentsInChildren<ClubMemberCell>().Select(cell => Label(cell, "memberName")).OrderBy(name => name).ToArray();
    }

    /// <summary>A club page's list as shown, top down: each section's header, each member's name.</summary>
    static string[] ListRows(Component page)
    {
        // Cast<Transform> walks only the direct children of scrollContentLayer, in sibling order,
        // and inactive rows are skipped. Member cells give their memberName label; any other row
        // gives its GameObject name.
        return page.transform.Find("scrollContentLayer").Cast<Transform>().Where(row => row.gameObject.activeSelf)
            .Select(row => row.GetComponent<ClubMemberCell>() != null ? Label(row, "memberName") : row.name).ToArray();
    }

    static string[] FriendNames(FriendsPage page, string container)
    {
        // Only the friend cells under the named container are read, so the full list and the
        // search list can be checked apart.
        return page.transform.Find(container).GetComponentsInChildren<UIFriendElement>().Select(cell => Label(cell, "friendName")).ToArray();
    }

    static JSONNode Database(string data)
    {
        // The file is read again on each call, so an Until that polls it sees writes made since
        // its last check.
        return JSON.Parse(File.ReadAllText(Path.Combine(data, "firebase-database.json")));
    }

    internal static JSONNode[] Children(JSONNode node)
    {
        // Gathers the object's values in order and drops their keys, which for these tables are
        // ids.
        var children = new System.Collections.Generic.List<JSONNode>();
        foreach (var child in node.AsObject) children.Add(child.Value);
        return children.ToArray();
    }

    static void SignUpAsGuest(GameRun run, string name)
    {
        // The wait that follows makes the new user findable by others before the caller goes on.
        run.PlayAsGuest(name);
        UntilStarterChampSaved(run);
    }

    internal static void SignUpWithEmail(GameRun run, string email, string password, string name)
    {
        // The steps come in the order the page reveals them: email, then password, then name.
        run.UntilPage(MenuPages.InitialLoginPage);
        run.Do(() => run.Page<InitialLoginPage>().OnCreateAccount());
        run.UntilPage(MenuPages.CreateAccountEmailPage);
        CreateAccountEmailPage page = run.Page<CreateAccountEmailPage>();
        run.Do(() => { Type(page, "emailField", email); page.OnUserAccountInputEnded(); });
        run.Do(() => { Type(page, "passwordField", password); page.OnUserPasswordInputEnded(); });
        run.Do(() => { Type(page, "usernameField", name); page.OnUserNameInputChanged(); page.OnSubmitUserName(); });
        run.UntilPage(MenuPages.MainPage);
        UntilStarterChampSaved(run);
    }

    internal static void SignInWithEmail(GameRun run, string email, string password)
    {
        run.UntilPage(MenuPages.InitialLoginPage);
        run.Do(() => run.Page<InitialLoginPage>().OnLogin());
        run.UntilPage(MenuPages.LoginPage);
        LoginPage page = run.Page<LoginPage>();
        run.Do(() => { Type(page, "userAccountField", email); page.OnUserAccountInputEnded(); });
        // The password is entered and submitted in one Do, after the account field has been
        // checked.
        run.Do(() => { Type(page, "userPassField", password); page.OnUserPassInputEnded(); page.OnSubmit(); });
        run.UntilPage(MenuPages.MainPage);
    }

    /// <summary>A first start on a new device where a player signs up with email; gives the data folder.</summary>
    internal static string NewUserWithEmail(string email, string password, string name, out string userId)
    {
        using (GameRun run = new GameRun())
        {
            // The run is disposed on leaving the using block, so the data folder is left for the
            // next GameRun.
            SignUpWithEmail(run, email, password, name);
            userId = GameRun.User.UserId;
            return run.Data;
        }
    }

    /// <summary>A new player gets the starter champ, and is saved: from then on others find them by name (their
    /// summary).</summary>
    static void UntilStarterChampSaved(GameRun run)
    {
        // The id is read before waiting; the summary is looked up in the database file under that
        // id.
        string userId = GameRun.User.UserId;
        run.Until(() => GameRun.User.HasStarterChamp, "the starter champ");
        run.Until(() => Database(run.Data)["local"]["UserStates"]["UserSummary"][userId] != null, "the user saved");
    }

    /// <summary>The next start of the device without the game's saved sign-in (the accounts and database stay).</summary>
    internal static GameRun StartWithoutSavedSignIn(string data)
    {
        // Only the prefs file is removed; the auth and database files stay for the next start.
        File.Delete(Path.Combine(data, "PlayerPrefs.json"));
        return new GameRun(data);
    }

    /// <summary>The device's guest account is offered ("found an account"); the player makes a new one.</summary>
    static void NewAccountInsteadOfTheFoundOne(GameRun run)
    {
        run.Until(() => UIManager.Instance.IsPopupActive(MenuPopups.ConfirmationPopup), "the found account's popup");
        // Cancel on the confirmation declines the found account.
        run.Do(() => UIManager.Instance.GetActivePopup(MenuPopups.ConfirmationPopup).GetComponent<ConfirmationPopup>().Cancel());
    }

    /// <summary>The main page's username search; gives the lobby against the user found. The device's random numbers
    /// start from a known seed here, so the game's racks are known.</summary>
    internal static LobbyPage SearchUser(GameRun run, string name)
    {
        // Seeded before the lobby and the game are made, so the random draws that follow, racks
        // included, repeat on each run.
        Random.InitState(3);
        MainPage main = run.Page<MainPage>();
        UsernameSearchElement search = main.GetComponentInChildren<UsernameSearchElement>(true);
        run.Do(() => { main.OnSearchUsernameButton(); Type(search, "usernameField", name); search.OnSearchButton(); });
        run.UntilPage(MenuPages.LobbyPage);
        return run.Page<LobbyPage>();
    }

    /// <summary>Starts the game of the lobby and plays a three-letter word of the rack through the centre.</summary>
    internal static void StartGameAndPlayAWord(GameRun run, LobbyPage lobby)
    {
        run.Do(() => lobby.OnStart());
        run.UntilPage(MenuPages.InGamePage);
        // currentPlayingGame is the game just started from the lobby.
        run.PlayAWord(GameRun.Game.userData.currentPlayingGame);
    }

    /// <summary>The friends page's Facebook button, with a Facebook account of the given id, name and friends on the
    /// device; gives the friends page.</summary>
    static FriendsPage ConnectFacebook(GameRun run, string fbId, string name, params string[] friendFbIds)
    {
        run.Do(() => run.Page<MainPage>().GetComponentInChildren<UIBottomTabBar>().OnFriendsButton());
        run.UntilPage(MenuPages.FriendsPage);
        // The Facebook account is set only around the connect tap and cleared in finally, so it
        // cannot carry into a later connect.
        FB.SetStandInAccount(fbId, name, friendFbIds.ToList());
        try
        {
            run.Do(() => run.Page<FriendsPage>().OnConnectFacebookButton());
        }
        finally
        {
            FB.SetStandInAccount(null, null, null);
        }
        return run.Page<FriendsPage>();
    }

    static ClubPage OpenClubs(GameRun run)
    {
        run.Do(() => run.Page<MainPage>().GetComponentInChildren<UIBottomTabBar>().OnClubButton());
        run.UntilPage(MenuPages.ClubPage);
        return run.Page<ClubPage>();
    }

    /// <summary>A member's club page opens on the club's chat once their clubs are read; they tap the club's tab.</summary>
    static MyClubsPage OpenMyClub(GameRun run)
    {
        ClubPage clubs = OpenClubs(run);
        // Waits for the chat tab to appear before switching to the club's own tab.
        run.Until(() => clubs.GetComponentInChildren<ClubChatPage>() != null, "the club's chat");
        run.Do(() => clubs.OnTapMyClub());
        return clubs.GetComponentInChildren<MyClubsPage>();
    }

    static void CreateClub(GameRun run, ClubPage clubs, string name, ClubType type)
    {
        run.Do(() => clubs.OnTapCreate());
        CreateEditClubPage create = clubs.GetComponentInChildren<CreateEditClubPage>();
        run.Do(() =>
        {
            Type(create, "nameInput", name);
            create.OnNameEntered(name);
            Type(create, "descriptionInput", "We love words");
            create.OnDescriptionEntered("We love words");
            // Index 0 for Open and 1 for any other type.
            create.OnChangeClubType(type == ClubType.Open ? 0 : 1);
            create.OnCreateTapped();
        });
        // Done once the user's affiliated clubs include the new club.
        run.Until(() => GameRun.User.ClubManager.GetUserAffiliatedClubs().Count > 0, "the club made");
    }

    /// <summary>The club page's search tab: searches, taps the one club found; gives its guest page.</summary>
    static GuestClubPage FindClub(GameRun run, ClubPage clubs, string text, string clubName)
    {
        ClubSearchPage search = clubs.GetComponentInChildren<ClubSearchPage>();
        run.Do(() => { Type(search, "searchField", text); search.OnSearchTapped(); });
        // Single requires the search to show exactly one club under searchContentLayer.
        ClubInfoWidget found = search.transform.Find("searchContentLayer").GetComponentsInChildren<ClubInfoWidget>().Single();
        Assert.Equal(clubName, Label(found, "clubName"));
        run.Do(() => found.OnButtonTapped());
        // The guest page opens over the search page, as its last child
        return search.transform.GetChild(search.transform.childCount - 1).GetComponent<GuestClubPage>();
    }
}
