/*
 * Survey invitation popup: accepting opens the configured survey link through Unity's
 * Application.OpenURL and closes it, while cancelling only closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SurveyPopup : MonoBehaviour
{

    public void Close()
    {
        UIManager.Instance.Close(this);
    }

    public void OnAccept()
    {
        Application.OpenURL(GameManager.Instance.designInformation.SurveyLink);
        Close();
    }

    public void OnCancel()
    {
        Close();
    }
}
