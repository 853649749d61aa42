using System;
using System.Collections.Generic;
using Firebase.Database;

// The user's chats. A chat with another user and a club's chat are rooms (GetRoomIdFor...; the server files a message
// sent with SendChatToUser/SendChatToClub under the same ids). Each room's messages come through ChatMessages. The
// server keeps one child per unread message under <prefix>/Chat/<userId>/UnreadCounts/Room/<roomId>, and puts each
// new message into <prefix>/Chat/<userId>/Inbox as { MessageId, RoomId, Message: { Message, SenderId, SenderName,
// Timestamp } }. From these come the unread badges of the pages and the chat toasts; the move and "online now"
// toasts are shown from here too.
public class ChatManager
{
    private const string ClubRoomPrefix = "Club_";

    private User user;
    private Dictionary<string, ChatMessages> rooms = new Dictionary<string, ChatMessages>();
    private HashSet<string> listenedRooms = new HashSet<string>();
    private Dictionary<string, HashSet<string>> unreadMessageIds = new Dictionary<string, HashSet<string>>();
    private Dictionary<string, int> lastOnlineToastTimes = new Dictionary<string, int>();

    // Messages sent before this are not toasted: they were in the inbox before the session (or the app's resume)
    private long toastMessagesSince;

    public ChatManager(User _user)
    {
        user = _user;
        toastMessagesSince = Epoch.CurrentMillsecond();

        FirebaseDatabaseManager db = GameManager.Instance.saveStateManager.FirebaseDatabaseManager;
        db.RegisterToUnreadMessageCountRoomAdded(user.UserId, OnUnreadRoomAdded);
        db.RegisterToNewInboxChanged(user.UserId, OnInboxMessage);
    }

    // The two user ids in order, so that both users get the same room
    public static string GetRoomIdForUser(string otherUserId)
    {
        string myUserId = GameManager.Instance.userData.serverUser.UserId;
        if (string.CompareOrdinal(myUserId, otherUserId) < 0)
        {
            return myUserId + "_" + otherUserId;
        }
        return otherUserId + "_" + myUserId;
    }

    public static string GetRoomIdForClub(string clubId)
    {
        return ClubRoomPrefix + clubId;
    }

    private static bool IsClubRoom(string roomId)
    {
        return roomId.StartsWith(ClubRoomPrefix);
    }

    private string GetOtherUserIdForRoom(string roomId)
    {
        if (roomId.StartsWith(user.UserId + "_"))
        {
            return roomId.Substring(user.UserId.Length + 1);
        }
        return roomId.Substring(0, roomId.Length - user.UserId.Length - 1);
    }

    public ChatMessages GetMessagesForUser(string otherUserId)
    {
        return GetMessagesForRoom(GetRoomIdForUser(otherUserId));
    }

    public ChatMessages GetMessagesForClub(string clubId)
    {
        return GetMessagesForRoom(GetRoomIdForClub(clubId));
    }

    private ChatMessages GetMessagesForRoom(string roomId)
    {
        if (!rooms.ContainsKey(roomId))
        {
            rooms[roomId] = new ChatMessages(user.UserId, roomId);
        }
        return rooms[roomId];
    }

    #region Unread counts

    public void MarkMessagesReadForUser(string otherUserId, Action onSuccess, Action<string> onError)
    {
        MarkMessagesRead(GetRoomIdForUser(otherUserId), onSuccess, onError);
    }

    public void MarkMessagesReadForClub(string clubId, Action onSuccess, Action<string> onError)
    {
        MarkMessagesRead(GetRoomIdForClub(clubId), onSuccess, onError);
    }

    private void MarkMessagesRead(string roomId, Action onSuccess, Action<string> onError)
    {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.MarkMessagesRead(user.UserId, roomId, () =>
        {
            unreadMessageIds.Remove(roomId);
            UnreadCountChanged(roomId, false);
            onSuccess();
        }, onError);
    }

    public int GetUnreadCountForUser(string otherUserId)
    {
        return GetUnreadCount(GetRoomIdForUser(otherUserId));
    }

    public int GetUnreadCountForAllUsers()
    {
        return GetUnreadCountForRooms(false);
    }

    public int GetUnreadCountForAllClubs()
    {
        return GetUnreadCountForRooms(true);
    }

    private int GetUnreadCount(string roomId)
    {
        return unreadMessageIds.ContainsKey(roomId) ? unreadMessageIds[roomId].Count : 0;
    }

    private int GetUnreadCountForRooms(bool clubRooms)
    {
        int count = 0;
        foreach (KeyValuePair<string, HashSet<string>> pair in unreadMessageIds)
        {
            if (IsClubRoom(pair.Key) == clubRooms)
            {
                count += pair.Value.Count;
            }
        }
        return count;
    }

    // A room got unread messages (again): listen to its messages being added and read
    private void OnUnreadRoomAdded(object sender, ChildChangedEventArgs args)
    {
        string roomId = args.Snapshot.Key;
        if (!listenedRooms.Add(roomId))
        {
            return;
        }

        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.RegisterToUnreadMessageCountRoomElementsChanged(user.UserId, roomId,
            (object _sender, ChildChangedEventArgs _args) =>
            {
                if (!unreadMessageIds.ContainsKey(roomId))
                {
                    unreadMessageIds[roomId] = new HashSet<string>();
                }
                unreadMessageIds[roomId].Add(_args.Snapshot.Key);
                UnreadCountChanged(roomId, true);
            },
            (object _sender, ChildChangedEventArgs _args) =>
            {
                if (unreadMessageIds.ContainsKey(roomId))
                {
                    unreadMessageIds[roomId].Remove(_args.Snapshot.Key);
                }
                UnreadCountChanged(roomId, false);
            });
    }

    private void UnreadCountChanged(string roomId, bool gotNewMessage)
    {
        int unreadCount = GetUnreadCount(roomId);
        if (!IsClubRoom(roomId))
        {
            string otherUserId = GetOtherUserIdForRoom(roomId);
            UIManager.Instance.DoIfActive<MainPage>((page) => { page.UpdateUnreadMessagesUser(otherUserId, unreadCount); });
            UIManager.Instance.DoIfActive<InGamePage>((page) => { page.UpdateUnreadMessagesUser(otherUserId, unreadCount); });
            if (gotNewMessage)
            {
                UIManager.Instance.DoIfActive<UserChatPage>((page) => { page.GotNewChatMessages(otherUserId, unreadCount); });
            }
        }
        else
        {
            string clubId = roomId.Substring(ClubRoomPrefix.Length);
            UIManager.Instance.DoIfActive<ClubPage>((page) =>
            {
                if (gotNewMessage)
                {
                    page.GotNewChatMessages(clubId, unreadCount);
                }
                page.UpdateClubsBadge();
            });

            MenuPage activePage = UIManager.Instance.GetActivePage();
            if (activePage && activePage.BottomTabBar)
            {
                activePage.BottomTabBar.UpdateClubsBadge();
            }
        }
    }

    #endregion

    #region Toasts

    private void OnInboxMessage(object sender, ChildChangedEventArgs args)
    {
        BLChatMessage message = new BLChatMessage((Dictionary<string, object>)args.Snapshot.Value);
        if (GameManager.Instance.designInformation.HideChatToasts
            || message.senderId == user.UserId
            || message.timestamp < toastMessagesSince
            || UIManager.Instance.HasToastedMessage(message.Id)
            || IsChatOnScreen(message.roomId))
        {
            return;
        }

        UIManager.Instance.AddToastedMessage(message.Id);
        ChatMessageToast toast = UIManager.Instance.InstantiateNewChatMessageToast();
        toast.Init(message);
        UIManager.AddToast(toast.gameObject, false);
    }

    private bool IsChatOnScreen(string roomId)
    {
        if (IsClubRoom(roomId))
        {
            return UIManager.Instance.IsPageActive(MenuPages.ClubPage);
        }

        string otherUserId = GetOtherUserIdForRoom(roomId);
        bool onScreen = false;
        UIManager.Instance.DoIfActive<UserChatPage>((page) => { onScreen = page.otherUserId == otherUserId; });
        return onScreen;
    }

    // An opponent's move was played (a bot's queued move came due); messageId is unique for that move
    public void NewMoveCallback(string messageId, string gameId, string senderName)
    {
        if (GameManager.Instance.designInformation.HideMoveToasts || UIManager.Instance.HasToastedMessage(messageId))
        {
            return;
        }
        UIManager.Instance.AddToastedMessage(messageId);

        Game currentGame = GameManager.Instance.userData.currentPlayingGame;
        if (UIManager.Instance.IsPageActive(MenuPages.InGamePage) && currentGame != null && currentGame.GameId == gameId)
        {
            return;
        }

        MoveMessageToast toast = UIManager.Instance.InstantiateNewMoveMessageToast();
        toast.Init(messageId, gameId, senderName);
        UIManager.AddToast(toast.gameObject, false);
    }

    // At most one toast per friend in DesignInformation.OnlineToastRateLimit seconds
    public void OnNewUserOnline(UserFriend friend)
    {
        if (GameManager.Instance.designInformation.HideOnlineNowToasts)
        {
            return;
        }

        int now = Epoch.Current();
        if (lastOnlineToastTimes.ContainsKey(friend.userId)
            && now - lastOnlineToastTimes[friend.userId] < GameManager.Instance.designInformation.OnlineToastRateLimit)
        {
            return;
        }
        lastOnlineToastTimes[friend.userId] = now;

        UserOnlineToast toast = UIManager.Instance.InstantiateUserOnlineToast();
        toast.Init(friend);
        UIManager.AddToast(toast.gameObject, false);
    }

    // Messages that came while the app was in the background were notified by push: they are not toasted on resume
    public void ApplicationPaused(bool paused)
    {
        if (!paused)
        {
            toastMessagesSince = Epoch.CurrentMillsecond();
        }
    }

    #endregion
}
