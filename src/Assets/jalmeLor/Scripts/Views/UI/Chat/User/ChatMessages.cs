using System;
using System.Collections.Generic;
using SimpleJSON;

// The messages of one chat room (with another user or a club) that this client has fetched, oldest first, and the
// fetching of older and newer ones from <prefix>/Chat/<userId>/Messages/Room/<roomId>.
public class ChatMessages
{
    private string userId;
    private string roomId;
    private List<BLChatMessage> messages = new List<BLChatMessage>();
    /// <summary>
    /// messageIds holds every Id in messages, so a message returned by overlapping fetches, or
    /// cached after a send, is stored once.
    /// </summary>
    private HashSet<string> messageIds = new HashSet<string>();

    public ChatMessages(string _userId, string _roomId)
    {
        userId = _userId;
        roomId = _roomId;
    }

    // True once a fetch of older messages came back with fewer than asked: there is nothing older
    public bool HasOldestEverMessage { get; private set; }

    public List<BLChatMessage> GetCachedMessages()
    {
        return new List<BLChatMessage>(messages);
    }

    // The newest messages when nothing is cached yet, else the ones before the oldest cached message
    public void GetOlderChatMessages(int numMessages, Action<List<BLChatMessage>> onSuccess, Action<string> onError)
    {
        Action<string> onResult = (string json) =>
        {
            List<BLChatMessage> olderMessages = CacheMessages(json);
            // A short batch marks the start of the room: asking for 20 and getting 7 sets the
            // flag. A full batch of exactly 20 leaves it unset, so the next call may return 0
            // messages and set it then.
            if (olderMessages.Count < numMessages)
            {
                HasOldestEverMessage = true;
            }
            onSuccess(olderMessages);
        };

        FirebaseDatabaseManager db = GameManager.Instance.saveStateManager.FirebaseDatabaseManager;
        if (messages.Count == 0)
        {
            db.GetNewestMessagesForRoom(numMessages, userId, roomId, onResult, onError);
        }
        else
        {
            // messages is kept sorted oldest first, so messages[0].timestamp is the boundary
            // before which older messages are asked for.
            db.GetOlderMessagesForRoom(numMessages, messages[0].timestamp, userId, roomId, onResult, onError);
        }
    }

    // The messages after the newest cached message (all of them when nothing is cached)
    public void GetNewerChatMessages(Action<List<BLChatMessage>> onSuccess, Action<string> onError)
    {
        // With nothing cached, 0 is passed as the newest timestamp, so every message with a later
        // timestamp is requested.
        long newestTimestamp = messages.Count == 0 ? 0 : messages[messages.Count - 1].timestamp;
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.GetNewerMessagesForRoom(newestTimestamp, userId, roomId, (string json) =>
        {
            onSuccess(CacheMessages(json));
        }, onError);
    }

    public void CacheMessage(BLChatMessage message)
    {
        // HashSet.Add returns false for an Id already held, so a duplicate changes neither list.
        if (!messageIds.Add(message.Id))
        {
            return;
        }

        messages.Add(message);
        // Re-sorting after each insert keeps the oldest at index 0 and the newest at Count - 1,
        // which the fetch methods rely on.
        messages.Sort((BLChatMessage a, BLChatMessage b) => a.timestamp.CompareTo(b.timestamp));
    }

    // The fetched JSON is { "<messageId>": { Message, SenderId, SenderName, Timestamp }, ... }
    private List<BLChatMessage> CacheMessages(string json)
    {
        List<BLChatMessage> fetched = new List<BLChatMessage>();
        if (string.IsNullOrEmpty(json))
        {
            return fetched;
        }

        foreach (var pair in JSON.Parse(json) as JSONObject)
        {
            BLChatMessage message = new BLChatMessage(pair.Key, roomId, pair.Value.AsObject);
            // fetched also holds messages that were already cached; callers receive them again and
            // must skip Ids they already show.
            fetched.Add(message);
            CacheMessage(message);
        }
        // Keys of a JSON object come back in no time order, so the batch is sorted by timestamp
        // before it is returned.
        fetched.Sort((BLChatMessage a, BLChatMessage b) => a.timestamp.CompareTo(b.timestamp));
        return fetched;
    }
}
