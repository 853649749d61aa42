/*
 * Shows a one-to-one chat between the local user and one other user, whose id is otherUserId.
 * Opening the page or switching user loads that user's cached messages from ChatManager and then
 * asks for newer ones; if the cache is empty it asks for an older batch instead, and OnMore pages
 * further back. Each download callback is tied to the user id that was current when it was
 * requested. CreateUIMessages turns the results into message boxes, skipping ids already shown and
 * reordering all boxes by timestamp. Sent messages appear at once as pending boxes with a spinner
 * and are kept or destroyed when the send call reports back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;
using TMPro;
using System.Linq;

public class UserChatPage : MenuPage
{
    [SerializeField]
    private ScrollRect chatScroll;
    [SerializeField]
    private GameObject messagesContainer;
    [SerializeField]
    private ChatMessageBox rightMessageBoxPrefab;
    [SerializeField]
    private ChatMessageBox leftMessageBoxPrefab;
    [SerializeField]
    private ChatInputFieldPro inputField;
    [SerializeField]
    private Text OtherUserName;

    private string inputText;
    private string myUserId;

    // messages
    [SerializeField]
    int MessagesPerBatch = 20;
    /// <summary>
    /// Boxes for messages sent from this page that are still waiting for a server reply. They join
    /// the two collections below only once the send succeeds.
    /// </summary>
    private List<ChatMessageBox> pendingChatMessages = new List<ChatMessageBox>();
    /// <summary>
    /// Confirmed boxes keyed by message id. A message whose id is already here is never drawn
    /// again.
    /// </summary>
    private Dictionary<string, ChatMessageBox> currentChatMessages = new Dictionary<string, ChatMessageBox>();
    /// <summary>
    /// The same confirmed boxes paired with their timestamps. CreateUIMessages sorts this list and
    /// uses it to set the order of boxes in the container.
    /// </summary>
    private List<Tuple<long, ChatMessageBox>> chatMessages = new List<Tuple<long, ChatMessageBox>>();

    public string otherUserId { get; private set; }

    public override void Show()
    {
        base.Show();

        myUserId = GameManager.Instance.userData.serverUser.UserId;

        // With a game in progress, the opponent becomes the chat partner. Otherwise otherUserId is
        // left as it is and nothing is loaded, so ChangeActiveUser must pick a partner.
        if(GameManager.Instance.userData.currentPlayingGame != null)
        {
            Player remotePlayer = GameManager.Instance.userData.currentPlayingGame.RemotePlayer;
            otherUserId = remotePlayer.UserId;
            UserSummary userSummary = GameManager.Instance.userData.GetUserSummary(remotePlayer.UserId);
            if(userSummary != null)
            {
                OtherUserName.text = userSummary.GetNameForDisplay();
            }
            else
            {
                OtherUserName.text = string.Empty;
            }
            
            GetMessagesForActiveUser();
        }
        else
        {
            OtherUserName.text = string.Empty;
        }

        inputField.inputType = TMP_InputField.InputType.AutoCorrect;
    }

    public void ChangeActiveUser(string opponentId)
    {

        // Destroys the previous user's boxes first, so messages from two users never mix on
        // screen.
        this.Clear();

        otherUserId = opponentId;
        UserSummary userSummary = GameManager.Instance.userData.GetUserSummary(opponentId);
        if (userSummary != null)
        {
            OtherUserName.text = userSummary.GetNameForDisplay();
        }
        else
        {
            OtherUserName.text = string.Empty;
        }

        GetMessagesForActiveUser();

    }

    public void GetMessagesForActiveUser()
    {
        List<BLChatMessage> cachedMessages = GameManager.Instance.userData.User.ChatManager.GetMessagesForUser(otherUserId).GetCachedMessages();
        // With a cache, the cached messages are drawn at once and only newer ones are fetched.
        // With no cache, the most recent MessagesPerBatch messages are fetched.
        if(cachedMessages.Count > 0)
        {
            // show what we have
            this.OnDownloadMoreMessagesSuccess(cachedMessages, otherUserId);

            // Get the newest messages
            GetNewerMessagesForActiveUser();
        }
        else
        {
            // Get the latest set
            string requestedUserId = otherUserId;
            GameManager.Instance.userData.User.ChatManager.GetMessagesForUser(requestedUserId).GetOlderChatMessages( MessagesPerBatch, (_messages) =>
            {
                OnDownloadMoreMessagesSuccess(_messages, requestedUserId);
            }, OnDownloadMessagesFail);
        }
    }

    public void GetNewerMessagesForActiveUser()
    {

        string requestedUserId = otherUserId;
        GameManager.Instance.userData.User.ChatManager.GetMessagesForUser(requestedUserId).GetNewerChatMessages((_messages) =>
        {
            OnDownloadMoreMessagesSuccess(_messages, requestedUserId);
        }, OnDownloadMessagesFail);

    }

    public void GetOlderMessagesForActiveUser()
    {
        ChatMessages userChatMessages = GameManager.Instance.userData.User.ChatManager.GetMessagesForUser(otherUserId);
        // Stops paging once ChatMessages reports that the first message of the conversation is
        // already held.
        if(userChatMessages.HasOldestEverMessage)
        {
            return;
        }

        string requestedUserId = otherUserId;
        userChatMessages.GetOlderChatMessages(MessagesPerBatch, (_messages) =>
        {
            OnDownloadMoreMessagesSuccess(_messages, requestedUserId);
        }, OnDownloadMessagesFail);

    }

    /// <summary>
    /// After drawing, the messages are marked read on the server. A failure there is only logged,
    /// and the boxes stay on screen.
    /// </summary>
    private void OnDownloadMoreMessagesSuccess(List<BLChatMessage> _messages, string userId)
    {
        if(userId != otherUserId)
        {
            return;
        }

        this.CreateUIMessages(_messages);

        GameManager.Instance.userData.User.ChatManager.MarkMessagesReadForUser(userId, () =>
        {
        }, (string error) =>
        {
            BLLogger.LogError("Error marking messages read");
        });
    }

    /// <summary>
    /// Notifications for anyone other than the current partner are ignored. For the partner, only
    /// newer messages are fetched.
    /// </summary>
    public void GotNewChatMessages(string opponentId, int unreadCount)
    {
        if(opponentId != otherUserId)
        {
            return;
        }

        GetNewerMessagesForActiveUser();
    }

    private void OnDownloadMessagesSuccess(List<BLChatMessage> _messages)
    {
        this.Clear();
        this.OnDownloadMoreMessagesSuccess(_messages);
    }
    

    private void OnDownloadMoreMessagesSuccess(List<BLChatMessage> _messages)
    {
        this.CreateUIMessages(_messages);

        GameManager.Instance.userData.User.ChatManager.MarkMessagesReadForUser(otherUserId, () =>
        {
            
        }, (string error) =>
        {
            BLLogger.LogError("Error marking messages read");
        });
    }

    private void OnDownloadMessagesFail(string _messages)
    {

    }

    private void CreateUIMessages(List<BLChatMessage> messages)
    {
        bool atBottom = chatScroll.content.offsetMin.y > -50f;

        foreach (BLChatMessage chatMessage in messages)
        {
            // Skips messages already drawn. This happens when cached messages overlap a later
            // download, or when a sent message comes back in a newer-messages fetch.
            if(currentChatMessages.ContainsKey(chatMessage.Id))
            {
                continue;
            }

            string senderReceiverId = chatMessage.senderId;
            // Messages from the local user use the right-hand prefab, and everyone else's use the
            // left-hand one.
            ChatMessageBox boxPrefab = senderReceiverId == GameManager.Instance.userData.serverUser.UserId ? rightMessageBoxPrefab : leftMessageBoxPrefab;
            ChatMessageBox box = Instantiate(boxPrefab);
            box.showSpinner(false);

            string timeString = Epoch.GetTimeString(chatMessage.timestamp);
            box.SetMessageText(chatMessage.senderName, timeString, chatMessage.message);
            box.transform.SetParent(this.messagesContainer.transform, false);

            currentChatMessages.Add(chatMessage.Id, box);
            chatMessages.Add(new Tuple<long, ChatMessageBox>(chatMessage.timestamp, box));
        }

        // Orders all confirmed boxes oldest first. List.Sort is not stable, so boxes with equal
        // timestamps may swap places.
        chatMessages.Sort(delegate (Tuple<long, ChatMessageBox> a, Tuple<long, ChatMessageBox> b)
        {
            return a.Item1.CompareTo(b.Item1);
        });

        // Moving each box to the end in sorted order leaves the confirmed boxes in timestamp order
        // at the end of the container.
        foreach (Tuple<long, ChatMessageBox> message in chatMessages)
        {
            message.Item2.transform.SetAsLastSibling();
        }
    }

    public override void Hide()
    {
        base.Hide();

        // Clearing both ids means a late download reply no longer matches and is dropped.
        this.myUserId = string.Empty;
        this.otherUserId = string.Empty;
        this.Clear();
    }

    public void OnBackButton()
    {
        // Returns to the game page while a game is active, and to the main page otherwise.
        if(GameManager.Instance.userData.currentPlayingGame != null)
        {
            UIManager.Instance.ShowPage(MenuPages.InGamePage, false);
        }
        else
        {
            UIManager.Instance.ShowPage(MenuPages.MainPage, false);
        }
    }

    /// <summary>
    /// Destroys every message box, confirmed or pending. A pending send loses its box, and its
    /// later reply is ignored because the box is no longer in the list.
    /// </summary>
    private void Clear()
    {
        foreach (KeyValuePair<string, ChatMessageBox> keyValue in this.currentChatMessages)
        {
            Destroy(keyValue.Value.gameObject);
        }
        currentChatMessages.Clear();

        foreach (ChatMessageBox box in this.pendingChatMessages)
        {
            Destroy(box.gameObject);
        }
        pendingChatMessages.Clear();

        // This list holds the same boxes as currentChatMessages, so it is only emptied, not
        // destroyed again.
        chatMessages.Clear();

    }

    public void OnInputFiedFinished(string _text)
    {
        inputText = inputField.text;
        // Sends only when the on-screen keyboard closed with Done, so a cancelled keyboard or a
        // plain loss of focus does not send.
        if(inputField.touchScreenKeyboard != null && inputField.touchScreenKeyboard.status == TouchScreenKeyboard.Status.Done)
        {
            OnSend();
        }
        
    }

    public void OnSend()
    {
        inputText = inputField.text;
        // Empty input is ignored and the field is left as it is.
        if(string.IsNullOrEmpty(inputText))
        {
            return;
        }

        inputField.text = string.Empty;

        ChatMessageBox boxPrefab = rightMessageBoxPrefab;
        // The box is drawn immediately with a spinner and tracked as pending. The callbacks
        // capture this box so the reply updates the right one.
        ChatMessageBox box = Instantiate(boxPrefab);

        string timeString = Epoch.GetTimeString( Epoch.Current() * 1000L);
        box.SetMessageText(GameManager.Instance.userData.User.DisplayName, timeString, inputText);
        box.transform.SetParent(messagesContainer.transform, false);
        box.showSpinner(true);
        pendingChatMessages.Add(box);

        FirebaseFunctionsManager.SendChatToUser(otherUserId, inputText, GameManager.Instance.userData.User.DisplayName, ChatManager.GetRoomIdForUser(otherUserId), 
            (BLChatMessage message) =>
        {
            this.OnSendSuccess(box, message);
        }, (string error) =>
        {
            this.OnSendError(box, error);
        }
        );
    }

    public void OnMore()
    {
        this.GetOlderMessagesForActiveUser();
    }

    private void OnSendSuccess(ChatMessageBox box, BLChatMessage _messageData)
    {
        string opponentName = string.Empty;
        UserSummary opponentSummary = GameManager.Instance.userData.GetUserSummary(otherUserId);
        if(opponentSummary != null)
        {
            opponentName = opponentSummary.UserName;
        }
        // The send is recorded in analytics before the pending check, so it is tracked even if the
        // page was cleared in the meantime.
        AnalyticsManager.Instance.TrackChatSent(GameManager.Instance.userData.User, opponentName, otherUserId);

        // Only a box that is still pending is updated. Clear, called from Hide or
        // ChangeActiveUser, removes it from the list, so a late reply is ignored. While the box is
        // still pending, otherUserId is still the user the message was sent to.
        if (pendingChatMessages.Contains(box))
        {
            GameManager.Instance.userData.User.ChatManager.GetMessagesForUser(otherUserId).CacheMessage(_messageData);

            pendingChatMessages.Remove(box);
            box.showSpinner(false);
            // If a newer-messages download already drew this message id, the pending box is a
            // duplicate and is destroyed. Otherwise it becomes a confirmed box.
            if (currentChatMessages.ContainsKey(_messageData.Id))
            {
                Destroy(box.gameObject);
            }
            else
            {
                currentChatMessages.Add(_messageData.Id, box);
                chatMessages.Add(new Tuple<long, ChatMessageBox>(_messageData.timestamp, box));
            }

            // An empty list draws nothing new, but it re-sorts and reorders all boxes with the new
            // one in place.
            this.CreateUIMessages(new List<BLChatMessage>());
        }

    }

    private void OnSendError(ChatMessageBox box, string _message)
    {
        // Drops the pending box on failure, and nothing is kept for a retry.
        if (pendingChatMessages.Contains(box))
        {
            Destroy(box.gameObject);
            pendingChatMessages.Remove(box);
        }
    }

    IEnumerator ScrollToBottom(float duration)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        var starty = chatScroll.normalizedPosition.y;
        float t = 0;
        while(t < duration)
        {
            t += Time.deltaTime;
            chatScroll.normalizedPosition = new Vector2(0f, starty * (1 - Mathf.Lerp(0f, duration, t)));
            yield return new WaitForEndOfFrame();
        }
        chatScroll.normalizedPosition = new Vector2(0, 0);
    }
}
