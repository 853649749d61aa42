using UnityEngine;

// Asks the player to rate the game; "rate" opens the game's store page.
public class RateUsPopup : MenuPopup
{
    [SerializeField]
    private GameObject background;

    public void Show()
    {
        background.SetActive(true);
    }

    public void OnRate()
    {
        string storeLinkKey = GameManager.IsAndroid() ? "AppInfo.SoftUpdateLinkAndroid" : "AppInfo.SoftUpdateLink";
        Application.OpenURL(GameManager.Instance.configManager.GetString(storeLinkKey, string.Empty));
        Close();
    }

    public void OnCancel()
    {
        Close();
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }
}
