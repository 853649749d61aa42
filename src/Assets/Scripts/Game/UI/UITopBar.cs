/*
 * Top bar that shows the user's soft and hard currency and a level widget, and slides vertically
 * on and off screen. DetermineScreenPositions must run before either slide: it takes the current
 * local position as offscreen and one rect height lower as onscreen. SlideIn refreshes the values
 * and activates the object before animating. SlideOut waits, animates back, then deactivates the
 * object. The currency taps open the purchase popup on the matching tab.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITopBar : DooberReceiver
{
    [SerializeField]
    private Text coinAmount;

    [SerializeField]
    private Text premiumAmount;

    [SerializeField]
    private Image coinIcon;

    [SerializeField]
    private Image premiumIcon;

    [SerializeField]
    private PlayerLevelWidget levelWidget;

    private Vector3 offscreenPos;
    private Vector3 onscreenPos;

    public void Init(User user)
    {
        UpdateValues(user);
    }

    private float DeltaTime()
    {
        // Frame time is capped at 0.1 s, so a long stall moves the 0.4 s slide forward by at most
        // a quarter of its length instead of jumping straight to the end.
        float deltaTime = UnityEngine.Time.deltaTime;
        if (deltaTime > 0.1f)
        {
            deltaTime = 0.1f;
        }
        return deltaTime;
    }

    public void DetermineScreenPositions()
    {
        offscreenPos = transform.localPosition;
        onscreenPos = offscreenPos;
        onscreenPos.y -= GetComponent<RectTransform>().rect.height;
    }

    public IEnumerator SlideIn()
    {
        yield return new WaitForEndOfFrame();
        UpdateValues(GameManager.Instance.userData.User);
        gameObject.SetActive(true);
        transform.position = offscreenPos;

        float time = 0;
        float slideDuration = 0.4f;

        while (time < slideDuration)
        {
            time += DeltaTime();
            float t = time / slideDuration;
            // Linear interpolation. For example, at time 0.2 of the 0.4 s slide, t is 0.5 and the
            // bar is halfway down.
            transform.localPosition = offscreenPos + (onscreenPos - offscreenPos) * t;
            yield return new WaitForEndOfFrame();
        }

        // Final snap to the exact resting position, whatever the last step was.
        transform.localPosition = onscreenPos;
    }

    public IEnumerator SlideOut()
    {
        yield return new WaitForSeconds(0.3f);
        float time = 0;
        float slideDuration = 0.4f;

        while (time < slideDuration)
        {
            time += DeltaTime();
            float t = time / slideDuration;
            transform.localPosition = onscreenPos + (offscreenPos - onscreenPos) * t;
            yield return new WaitForEndOfFrame();
        }

        transform.localPosition = offscreenPos;
        gameObject.SetActive(false);
    }

    public void UpdateValues(User user) {
        // Nothing is updated until the item manager is initialized, so a later call is needed to
        // fill in the values.
        if (!GameManager.Instance.itemManager.IsInitialized)
        {
            return;
        }
            
        // Each part is null-checked, so a bar that lacks some of these widgets still updates the
        // rest.
        if (coinAmount != null && coinIcon != null) {
            Item coinItem = GameManager.Instance.itemManager.getItemById (Item.SoftCurrency);

            coinAmount.text = user.Inventory.VisualQuantityForItemId (Item.SoftCurrency).ToString ();
            coinIcon.sprite = coinItem.Icon;
        }
        if (premiumAmount != null && premiumIcon != null) {
            Item premiumItem = GameManager.Instance.itemManager.getItemById (Item.HardCurrency);

            premiumAmount.text = user.Inventory.VisualQuantityForItemId (Item.HardCurrency).ToString ();
            premiumIcon.sprite = premiumItem.Icon;
        }

        if (levelWidget != null) {
            levelWidget.UpdateUser (user);
        }
    }

    public void OnHardCurrencyTapped()
    {
        // Does nothing if the purchase popup is already open. Otherwise it closes mission toasts,
        // plays the tap sound, opens the popup on tab 0 and tracks the tap with true for hard
        // currency.
        if (!UIManager.Instance.IsPopupActive(MenuPopups.IapPopup))
        {
            UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);

            SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
            var iapPage = UIManager.Instance.ShowPopup(MenuPopups.IapPopup).GetComponent<IapsPage>();
            iapPage.Show(tab:0);
            AnalyticsManager.Instance.TrackIapButtonsTapped(GameManager.Instance.userData.User, UIManager.Instance.ActivePageType, true);
        }
    }

    public void OnSoftCurrencyTapped()
    {
        if (!UIManager.Instance.IsPopupActive(MenuPopups.IapPopup))
        {
            UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);

            SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
            var iapPage = UIManager.Instance.ShowPopup(MenuPopups.IapPopup).GetComponent<IapsPage>();
            // Same flow as the hard currency tap, but opens tab 1 and tracks the tap with false.
            iapPage.Show(tab:1);
            AnalyticsManager.Instance.TrackIapButtonsTapped(GameManager.Instance.userData.User, UIManager.Instance.ActivePageType, false);
        }
    }
}
