/*
 * Shows a blocking error popup in one of three forms and reports each showing to analytics. Open
 * and OpenWithError show the quit button and, if asked, a support-email link; OpenWithError also
 * shows an error line. OpenWithLink instead shows a button that opens the given link, and hides
 * both the quit button and the support link. Close hands the popup back to UIManager, and ExitApp
 * quits the application.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoEscapePopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private Text title;

    [SerializeField]
    private Text info;

    [SerializeField]
    private Text error;

    [SerializeField]
    private GameObject linkButton;
    [SerializeField]
    private GameObject quitButton;

    /// <summary>
    /// Set only by OpenWithLink and read by onLinkButton.
    /// </summary>
    private string link;
    [SerializeField]
    private LinkTextClicker emailSupportLink;

    public void Open(string _title, string _info, bool showHelpLink)
    {
        background.SetActive(true);

        title.text = _title;
        info.text = _info;
        error.text = string.Empty;
        // Always hides the error line here, because its text was just emptied.
        error.gameObject.SetActive(!string.IsNullOrEmpty(error.text));

        linkButton.SetActive(false);
        quitButton.SetActive(true);

        AnalyticsManager.Instance.TrackErrorShown(_title, _info, string.Empty, string.Empty);

        emailSupportLink.gameObject.SetActive(showHelpLink);
        // Gives the support link from design information to the link clicker under the key
        // SUPPORTLINK.
        emailSupportLink.urls.Add("SUPPORTLINK", GameManager.Instance.designInformation.supportLink);
    }

    public void OpenWithError(string _title, string _info, string _error, bool showHelpLink)
    {
        background.SetActive(true);

        title.text = _title;
        info.text = _info;
        error.text = _error;
        // The error line shows only when a non-empty error string was passed.
        error.gameObject.SetActive(!string.IsNullOrEmpty(error.text));

        linkButton.SetActive(false);
        quitButton.SetActive(true);

        AnalyticsManager.Instance.TrackErrorShown(_title, _info, _error, string.Empty);

        emailSupportLink.gameObject.SetActive(showHelpLink);
        emailSupportLink.urls.Add("SUPPORTLINK", GameManager.Instance.designInformation.supportLink);
    }

    public void OpenWithLink(string _title, string _info, string _link)
    {
        background.SetActive(true);

        title.text = _title;
        info.text = _info;
        link = _link;
        error.text = string.Empty;
        error.gameObject.SetActive(!string.IsNullOrEmpty(error.text));

        // With an empty link, neither the link button nor the quit button is shown.
        linkButton.SetActive(!string.IsNullOrEmpty(link));
        quitButton.SetActive(false);
        emailSupportLink.gameObject.SetActive(false);

        // The link goes in the fourth analytics argument; the other two forms pass an empty string
        // there.
        AnalyticsManager.Instance.TrackErrorShown(_title, _info, string.Empty, _link);

    }

    public void onLinkButton()
    {
        Application.OpenURL(link);
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }

    public void ExitApp()
    {
        Application.Quit();
    }
}
