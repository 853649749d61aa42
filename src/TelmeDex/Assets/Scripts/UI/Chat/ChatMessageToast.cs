/*
 * Shows a chat message as a toast that dismisses itself after a time set in the design
 * information. It is filled either from a message or by copying another toast's visible text and
 * profile picture. Both paths hide the time label and start the same dismissal coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChatMessageToast : MonoBehaviour
{
  [SerializeField]
  private Text userNameLetter;

  [SerializeField]
  private Text userName;

  [SerializeField]
  private Image profilePic = null;

  [SerializeField]
  private Text time;

  [SerializeField]
  private TextMeshProUGUI messageText;

  public void Init(BLChatMessage message)
  {
    userNameLetter.text = UIUtils.GetInitialLetter(message.senderName);
    userName.text = message.senderName;
    time.text = message.timestamp.ToString();
    messageText.text = message.message;
    time.gameObject.SetActive(false);
    profilePic.gameObject.SetActive(false);

    // The profile image starts hidden. It is handed to AssetManager only when the sender's summary
    // exists and has a profile URL.
    UserSummary summary = GameManager.Instance.userData.GetUserSummary(message.senderId);
    if (summary != null && !String.IsNullOrEmpty(summary.ProfileURL))
    {
      AssetManager.Instance.GetProfileSprite(summary.ProfileURL, summary.ProfileCacheKey, profilePic, null);
    }

    StartCoroutine(UpdateProgress());
  }

  public void Init(ChatMessageToast copy)
  {
    userNameLetter.text = copy.userNameLetter.text;
    userName.text = copy.userName.text;
    time.text = copy.time.text;
    messageText.text = copy.messageText.text;
    time.gameObject.SetActive(false);
    profilePic.gameObject.SetActive(copy.profilePic.gameObject.activeSelf);
    profilePic.sprite = copy.profilePic.sprite;

    StartCoroutine(UpdateProgress());
  }

  /// <summary>
  /// Waits for the end of the frame, then for ChatToastDismissTime seconds. It then asks UIManager
  /// to close the toast and deactivates the toast's object.
  /// </summary>
  public IEnumerator UpdateProgress()
  {
    // waiting one frame let the layout update
    // for accurate swap-in animation.
    yield return new WaitForEndOfFrame();
    
    yield return new WaitForSeconds(GameManager.Instance.designInformation.ChatToastDismissTime);
    UIManager.Instance.DoCloseToast(gameObject);
    gameObject.SetActive(false);
  }

  public void OnCloseButton()
  {
    UIManager.Instance.DoCloseToast(gameObject);
  }
}
