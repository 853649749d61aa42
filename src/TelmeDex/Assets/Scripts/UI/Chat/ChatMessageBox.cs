/*
 * Writes a chat message's sender initial, display name, time and text into whichever of its fields
 * are assigned, skipping any that are not. It also toggles an optional loading spinner.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChatMessageBox : MonoBehaviour
{
  [SerializeField]
  private Text userNameLetter;

  [SerializeField]
  private Text userName;

  [SerializeField]
  private Text time;

  [SerializeField]
  private TextMeshProUGUI messageText;

  [SerializeField]
  private Image loadingSpinner;

  public void SetMessageText(string _displayName, string _time, string _message)
  {
    if (userNameLetter != null)
    {
      userNameLetter.text = UIUtils.GetInitialLetter(_displayName);
    }

    if (userName != null)
    {
      userName.text = _displayName;
    }

    if (time != null)
    {
      time.text = _time;
    }

    if (messageText != null)
    {
      messageText.text = _message;
    }
  }

  /// <summary>
  /// Does nothing when no spinner is assigned.
  /// </summary>
  public void showSpinner(bool show)
  {
    if (loadingSpinner != null)
    {
      loadingSpinner.gameObject.SetActive(show);
    }
  }
}
