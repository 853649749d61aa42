/*
 * Tracks the Firebase Cloud Messaging token and remembers notifications the player opened the app
 * through. RequestToken subscribes the two handlers. OnTokenReceived stores the token and passes
 * it on to the user data. OnMessageReceived sorts each opened notification into one slot per
 * NotificationMessageType and raises OnNotificationOpened. Game code can then check a slot with
 * AppOpenedFromNotif, which leaves it intact, or consume one with GetOpenNotif, which clears it.
 */
using System;
using UnityEngine;
using Firebase;
using Firebase.Unity;
using Firebase.Database;
using Firebase.Messaging;

public class FirebaseMessagingManager {

    public string firebaseToken = string.Empty;
    public bool firebaseTokenSet;
    
    private Firebase.Messaging.FirebaseMessage endTurnNotifMsg;
    private Firebase.Messaging.FirebaseMessage chatNotifMsg;
    private Firebase.Messaging.FirebaseMessage secondChampNotifMsg;
    private Firebase.Messaging.FirebaseMessage campaignNotifMsg;

    public FirebaseMessagingManager() {
        firebaseToken = string.Empty;
        firebaseTokenSet = false;
    }

    /// <summary>
    /// Only looks at the slot and never clears it, so it can be called repeatedly before
    /// GetOpenNotif consumes the message. A type with no case returns false.
    /// </summary>
    public bool AppOpenedFromNotif(NotificationMessageType msgType) {
        
        switch(msgType) {
            case NotificationMessageType.EndTurn: {
                return endTurnNotifMsg != null;
            }
                
            case NotificationMessageType.ChatMessage: {
                return chatNotifMsg != null;
            }

            case NotificationMessageType.SecondChamp: {
                return secondChampNotifMsg != null;
            }

            case NotificationMessageType.Campaign: {
                return campaignNotifMsg != null;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Returns at most one message per call, checking end turn, then chat, then second champ, then
    /// campaign. The returned slot is cleared, so each message is handed out once. For example,
    /// with both a chat and a campaign message stored, the first call returns chat, the second
    /// returns campaign and the third returns null.
    /// </summary>
    public FirebaseMessage GetOpenNotif() {

        FirebaseMessage notifToReturn = null;

        if(endTurnNotifMsg != null) {
            notifToReturn = endTurnNotifMsg;
            endTurnNotifMsg = null;
            return notifToReturn;
        }

        if(chatNotifMsg != null) {
            notifToReturn = chatNotifMsg;
            chatNotifMsg = null;
            return notifToReturn;
        }

        if(secondChampNotifMsg != null) {
            notifToReturn = secondChampNotifMsg;
            secondChampNotifMsg = null;
            return notifToReturn;
        }

        if(campaignNotifMsg != null) {
            notifToReturn = campaignNotifMsg;
            campaignNotifMsg = null;
            return notifToReturn;
        }

        return notifToReturn;
    }
    
    /// <summary>
    /// Both handlers are attached here, so no token or message is recorded before this runs.
    /// </summary>
    public void RequestToken() {

        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;

    }
        
    /// <summary>
    /// The token is always kept in firebaseToken. It is pushed to the user data only if that data
    /// is already loaded; otherwise it just waits in the field.
    /// </summary>
    public void OnTokenReceived(object sender, TokenReceivedEventArgs token) {

        firebaseToken = token.Token;

        if(GameManager.Instance.userData != null) {
            GameManager.Instance.userData.TryUpdateToken();
        }

    }
        
    /// <summary>
    /// Messages that arrive without the notification being opened are ignored, so the slots only
    /// ever hold notifications the player tapped.
    /// </summary>
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e) {

        if(e.Message.NotificationOpened) {
            OpenNotification(e.Message);
        }
    }
        
    /// <summary>
    /// The "type" data value must be the exact name of a NotificationMessageType member, because
    /// Enum.Parse throws on any other name. A newer notification of the same type replaces the
    /// stored one, and a parsed type without a case is dropped without raising the event.
    /// </summary>
    private void OpenNotification(Firebase.Messaging.FirebaseMessage notif) {
        string notifMsgType = notif.Data["type"];

        NotificationMessageType msgType = (NotificationMessageType)(Enum.Parse(typeof(NotificationMessageType), notifMsgType));
        switch(msgType) {
            
            case NotificationMessageType.EndTurn: {
                endTurnNotifMsg = notif;
                if(GameManager.Instance.eventManager.OnNotificationOpened != null) {
                    GameManager.Instance.eventManager.OnNotificationOpened();
                }
                break;
            }
                
            case NotificationMessageType.ChatMessage: {
                chatNotifMsg = notif;
                if(GameManager.Instance.eventManager.OnNotificationOpened != null) {
                    GameManager.Instance.eventManager.OnNotificationOpened();
                }
                break;
            }

            case NotificationMessageType.SecondChamp: {
                    secondChampNotifMsg = notif;
                    if (GameManager.Instance.eventManager.OnNotificationOpened != null) {
                        GameManager.Instance.eventManager.OnNotificationOpened ();
                    }
                break;

                }
            case NotificationMessageType.Campaign: {
                    campaignNotifMsg = notif;
                    if (GameManager.Instance.eventManager.OnNotificationOpened != null) {
                        GameManager.Instance.eventManager.OnNotificationOpened ();
                    }
                    break;

                }
        }
    }
}
