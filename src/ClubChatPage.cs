/*
 * Shows the chat for one of the user's clubs. Initialize picks the active club and lays out the
 * header, and UpdateSelectedClubIndex clears the view and loads messages for the chosen club.
 * Messages come from the ChatManager's per-club store, cached ones first and otherwise fetched in
 * batches, and every successful fetch goes through OnDownloadMoreMessagesSuccess into
 * CreateUIMessages. A sent message appears at once as a right-side box with a spinner, and it
 * joins the confirmed set only when the Firebase function call succeeds. Three collections share
 * the boxes: confirmed ones keyed by message id, unconfirmed ones in a pending list, and a
 * timestamp list that fixes the display order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Database;
using Firebase.Functions;
using UnityEngine;
using UnityEngine.UI;

public class ClubChatPage : MonoBehaviour
{
    [SerializeField] private ActiveClubWidget activeClubWidget;
    [SerializeField] private ClubInfoWidget clubInfo;
    [SerializeField] private ScrollRect chatScroll;
    [SerializeField] private GameObject chatContentLayer;
    [SerializeField] private ChatInputField inputField;

    [SerializeField] private ChatMessageBox rightMessageBoxPrefab;
    [SerializeField] private ChatMessageBox leftMessageBoxPrefab;

    [SerializeField] private CreateEditClubPage editPagePrefab;

    /// <summary>
    /// Number of messages asked for on each older-history fetch, and also on the first fetch when
    /// the cache is empty.
    /// </summary>
    [SerializeField] private int MessagesPerBatch = 20;

    private User user;

    private List<ClubDetails> userClubs;
    private int activeClubIndex;

    private string inputText;
    /// <summary>
    /// Boxes for messages that are sent but not yet confirmed. The send callbacks check this list,
    /// so a box that CleanupContent has removed turns a late callback into a no-op.
    /// </summary>
    private List<ChatMessageBox> pendingChatMessages = new List<ChatMessageBox>();
    /// <summary>
    /// Confirmed boxes keyed by message id. The key lets overlapping fetches skip messages that are
    /// already shown.
    /// </summary>
    private Dictionary<string, ChatMessageBox> currentChatMessages = new Dictionary<string, ChatMessageBox>();

    /// <summary>
    /// Every confirmed box paired with its message timestamp. It is sorted on each CreateUIMessages
    /// call to set the sibling order, oldest first.
    /// </summary>
    private List<Tuple<long, ChatMessageBox>> chatMessages = new List<Tuple<long, ChatMessageBox>>();

    public ClubDetails activeClub { get; private set; }


    public void Initialize(User _user)
    {
        user = _user;
        userClubs = user.ClubManager.GetUserAffiliatedClubs();
        activeClubIndex = user.ClubManager.CurrentActiveClubIndex;
        // With no clubs there is nothing to chat in, so the active page is asked to rerun
        // OnGetClubsSuccess, which rebuilds its tabs from the club count.
        if (userClubs.Count == 0)
        {
            UIManager.Instance.DoIfActive((page) => { page.OnGetClubsSuccess(); });
            return;
        }
        activeClub = userClubs[activeClubIndex];
        // The club switcher only appears for two or more clubs, and its height is taken out of the
        // space below it. For a switcher 80 units tall, the info widget moves down 80 and the
        // scroll view's top edge drops 80.
        if (userClubs.Count > 1)
        {
            activeClubWidget.Initialize(this, userClubs, activeClubIndex);
            activeClubWidget.gameObject.SetActive(true);
            var offset = activeClubWidget.GetComponent<RectTransform>().sizeDelta.y;
            clubInfo.transform.localPosition += new Vector3(0, -offset, 0);
            chatScroll.GetComponent<RectTransform>().offsetMax += new Vector2(0, -offset);
        }
        else{
            activeClubWidget.gameObject.SetActive(false);
        }

        clubInfo.SetButtonAction(() => { OnClubDetailsTapped(); });

        // Loads the messages for the starting club; activeClub is set again there to the same
        // club.
        UpdateSelectedClubIndex(activeClubIndex);
    }

    public void UpdateSelectedClubIndex(int index)
    {
        // Writing the index back to ClubManager makes this club the starting one the next time
        // Initialize runs.
        user.ClubManager.CurrentActiveClubIndex = index;
        activeClubIndex = index;
        activeClub = userClubs[activeClubIndex];
        clubInfo.Initialize(user, activeClub);
        // SetupPage calls CleanupContent again, and that second pass finds the collections already
        // empty.
        CleanupContent();
        SetupPage();
    }

    public void OnClubDetailsTapped()
    {
        var editcontroller = Instantiate(editPagePrefab);
        editcontroller.Initialize(user, activeClub);
        editcontroller.transform.SetParent(transform, false);
        editcontroller.transform.SetSiblingIndex(transform.childCount - 1);
    }

    public void CleanupContent()
    {
        foreach (var kvp in currentChatMessages)
        {
            Destroy(kvp.Value.gameObject);
        }
        currentChatMessages.Clear();
        foreach (var message in pendingChatMessages)
        {
            Destroy(message.gameObject);
        }
        pendingChatMessages.Clear();

        // chatMessages holds the same boxes as the two collections above, so it is only cleared;
        // destroying its boxes again is not needed.
        chatMessages.Clear();
    }

    private void SetupPage()
    {
        CleanupContent();
        //// GET CHAT MESSAGES ////
        GetCachedMessagesForActiveClub();
    }

    public void GetCachedMessagesForActiveClub()
    {
        var clubId = activeClub.ClubId;
        var messages = GameManager.Instance.userData.User.ChatManager.GetMessagesForClub(clubId).GetCachedMessages();
        // A non-empty cache is shown as it is, with no network request.
        if (messages.Count > 0)
        {
            OnDownloadMoreMessagesSuccess(messages, clubId);
        }
        else
        {
            GameManager.Instance.userData.User.ChatManager.GetMessagesForClub(clubId).GetOlderChatMessages(MessagesPerBatch, (_messages) => {
                OnDownloadMoreMessagesSuccess(_messages, clubId);
            }, OnDownloadMessagesFail);
        }
    }

    public void GetNewerMessagesForActiveClub()
    {
        var clubId = activeClub.ClubId;
        GameManager.Instance.userData.User.ChatManager.GetMessagesForClub(clubId).GetNewerChatMessages((_messages) => {
            OnDownloadMoreMessagesSuccess(_messages, clubId);
        }, OnDownloadMessagesFail);
    }

    public void GetOlderMessagesForActiveClub()
    {
        var clubId = activeClub.ClubId;
        // This local is the club's message store; it hides the field of the same name.
        var chatMessages = GameManager.Instance.userData.User.ChatManager.GetMessagesForClub(clubId);

        // Once the store holds the club's earliest message, further requests for older messages do
        // nothing.
        if (chatMessages.HasOldestEverMessage) return;

        chatMessages.GetOlderChatMessages(MessagesPerBatch, (_messages) => {
            OnDownloadMoreMessagesSuccess(_messages, clubId);
        }, OnDownloadMessagesFail);
    }

    /// <summary>
    /// All successful fetches pass through here. Fetches are asynchronous, so a result for a club
    /// the user has since left is dropped. After the messages are displayed, the club's messages
    /// are marked read; a failure there is only logged.
    /// </summary>
    private void OnDownloadMoreMessagesSuccess(List<BLChatMessage> _messages, string clubId)
    {
        //Check that we haven't switched clubs
        if (clubId != activeClub.ClubId) return;
        CreateUIMessages(_messages);

        //Mark read
        GameManager.Instance.userData.User.ChatManager.MarkMessagesReadForClub(clubId, () => {}, (string error) => {
            BLLogger.LogError("Error marking messages read");
        });
    }

    private void OnDownloadMessagesFail(string _messages)
    {
    }

    private void CreateUIMessages(List<BLChatMessage> messages)
    {
        // Read before any boxes are added, so the check reflects the view as the user left it.
        // With offsetMin.y at -20 the view follows new messages; at -300, scrolled up into
        // history, it stays where it is.
        bool snaptobottom = chatScroll.content.offsetMin.y > -50;
        foreach (var message in messages)
        {
            if (currentChatMessages.ContainsKey(message.Id)) continue; // in case of message overlaps we don't want to relist it
            var senderid = message.senderId;
            // A message whose sender id equals the server user's id gets the right-side box; every
            // other message gets the left one.
            ChatMessageBox prefab = senderid == GameManager.Instance.userData.serverUser.UserId ? rightMessageBoxPrefab : leftMessageBoxPrefab;
            var box = Instantiate(prefab);
            box.SetMessageText(message.senderName, string.Empty, message.message);
            box.transform.SetParent(chatContentLayer.transform, false);
            currentChatMessages.Add(message.Id, box);
            chatMessages.Add(new Tuple<long, ChatMessageBox>(message.timestamp, box));
        }
        // The whole list is sorted again each time, so an older batch fetched later still lands
        // above newer messages. Calling SetAsLastSibling in sorted order then rebuilds the child
        // order from oldest to newest. List.Sort is unstable, so boxes with equal timestamps have
        // no fixed order between them.
        chatMessages.Sort((a, b) =>
        {
            return a.Item1.CompareTo(b.Item1);
        });
        foreach (var entry in chatMessages)
        {
            entry.Item2.transform.SetAsLastSibling();
        }

        if (snaptobottom)
        {
            StartCoroutine(ScrollToBottom(.05f));
        }
    }

    /// <summary>
    /// Stores the field's current text; the string passed in is not read.
    /// </summary>
    public void OnInputFiedFinished(string _text)
    {
        inputText = inputField.text;
    }

    public void OnSend()
    {
        inputText = inputField.text;
        inputField.text = string.Empty;
        var rightprefab = rightMessageBoxPrefab;
        // The box is shown before the server replies. It is not keyed by id yet, because the id
        // only comes back in the reply.
        var box = Instantiate(rightprefab);
        box.SetMessageText(GameManager.Instance.userData.User.DisplayName, string.Empty, inputText);
        box.transform.SetParent(chatContentLayer.transform, false);
        box.showSpinner(true);
        pendingChatMessages.Add(box);

        FirebaseFunctionsManager.SendChatToClub(activeClub.ClubId, inputText, GameManager.Instance.userData.User.DisplayName, ChatManager.GetRoomIdForClub(activeClub.ClubId), (message) => {
            OnSendSuccess(box, message);
        }, (error) => {
            OnSendError(box, error);
        });
    }

    public void OnMore()
    {
        GetOlderMessagesForActiveClub();
    }

    /// <summary>
    /// Acts only while the box is still pending, meaning no club switch or cleanup happened in
    /// between. If a fetch has already shown this message id, the optimistic box is a duplicate and
    /// is destroyed; otherwise it becomes the confirmed box.
    /// </summary>
    private void OnSendSuccess(ChatMessageBox box, BLChatMessage _messageData)
    {
        // display message
        if (pendingChatMessages.Contains(box))
        {
            var activeclubid = activeClub.ClubId;
            //Cache the message locally
            GameManager.Instance.userData.User.ChatManager.GetMessagesForClub(activeclubid).CacheMessage(_messageData);

            pendingChatMessages.Remove(box);
            box.showSpinner(false);
            if (currentChatMessages.ContainsKey(_messageData.Id))
            {
                Destroy(box.gameObject);
            }
            else
            {
                currentChatMessages.Add(_messageData.Id, box);
                chatMessages.Add(new Tuple<long, ChatMessageBox>(_messageData.timestamp, box));
            }

            // An empty list adds nothing, but the call re-sorts by timestamp so the adopted box
            // moves to its server timestamp, and it may scroll to the bottom.
            CreateUIMessages(new List<BLChatMessage>());
        }
    }

    /// <summary>
    /// A failed send only removes the optimistic box; the typed text was already cleared from the
    /// input field.
    /// </summary>
    private void OnSendError(ChatMessageBox box, string _message)
    {
        if (pendingChatMessages.Contains(box))
        {
            Destroy(box.gameObject);
            pendingChatMessages.Remove(box);
        }
    }

    /// <summary>
    /// The two end-of-frame waits let the layout take in the new boxes before the scroll position
    /// is read. The loop runs for about duration seconds, and the final assignment sets y to 0, the
    /// bottom of a ScrollRect's range.
    /// </summary>
    IEnumerator ScrollToBottom(float duration)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        float starty = chatScroll.normalizedPosition.y;
        float t = 0;
        while (t < duration)
        {
            t += Time.deltaTime;
            chatScroll.normalizedPosition = new Vector2(0, starty * (1 - Mathf.Lerp(0, duration, t)));
            yield return new WaitForEndOfFrame();
        }
        chatScroll.normalizedPosition = new Vector2(0, 0);
    }
}
