/*
 * Shows a toast saying another player has made a move and hides it after a delay set in design
 * information. Either Init sets the text and starts UpdateProgress, which asks UIManager to close
 * the toast and then deactivates it; the close button only asks UIManager to close it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoveMessageToast : MonoBehaviour
{
    [SerializeField]
    private Text messageText;

    public void Init(string messageId, string gameId, string senderName)
    {
        messageText.text = senderName + " has made a move!";

        StartCoroutine(UpdateProgress());
    }

    /// <summary>
    /// Copies just the shown text, so the new toast runs its own full dismiss timer.
    /// </summary>
    public void Init(MoveMessageToast copy)
    {
        messageText.text = copy.messageText.text;

        StartCoroutine(UpdateProgress());
    }

    public IEnumerator UpdateProgress()
    {
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(GameManager.Instance.designInformation.MoveToastDismissTime);

        UIManager.Instance.DoCloseToast(gameObject);
        gameObject.SetActive(false);
    }

    public void OnCloseButton()
    {
        UIManager.Instance.DoCloseToast(gameObject);
    }
}
