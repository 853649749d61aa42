/***
 * Allows images/text to be easily swapped to quickly visually set button state
 */

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Drives one power slot. UpdatePowerButton sets the icon, charge count and click handler from the
/// champion's power, and the pointer handlers sink the icons while the button is held.
/// </summary>
public class UIPowerButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
{
    public UnityEngine.UI.Button powerButton;
    public Image powerIcon;
    public Image powerIconPassive;
    public Text powerCharge;
    public Image powerChargeInfinity;
    /// <summary>
    /// isPressed is true from pointer down to pointer up. isLowered records whether the lowered
    /// offset and scale are applied, so they are applied at most once.
    /// </summary>
    public bool isPressed;
    public bool isLowered;

    private static Vector3 upScaleIcon = new Vector3(1, 1, 1);
    /// <summary>
    /// The lowered state shrinks the icons to 95% on x and y.
    /// </summary>
    private static Vector3 downScaleIcon = new Vector3(.95f, .95f, 1);
    private static Vector3 upScaleCharge = new Vector3(1, 1, 1);
    private static Vector3 downScaleCharge = new Vector3(1f, 1f, 1);

    /// <summary>
    /// Offsets for the lowered state; translating by (dx, -dy) and later by (-dx, dy) cancel each
    /// other.
    /// </summary>
    private static int iconDx = 0;
    private static int iconDy = 0;
    private static int chargeDx = 0;
    private static int chargeDy = 0;

    public void RemoveAllListeners()
    {
        powerButton.onClick.RemoveAllListeners();
    }

    public void Start()
    {
        isPressed = false;
        isLowered = false;
    }

    /// <summary>
    /// If champ has no power at powerNumber, the whole button is hidden.
    /// </summary>
    public void UpdatePowerButton(Player player, int powerNumber, int globalPowerNumber, InGamePage page)
    {
        Game game = player.Game;
        Champ champ = player.Champ;
        ChampPower power = champ.GetPower(powerNumber);

        if (power == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        powerIcon.sprite = power.PowerIcon;
        powerIconPassive.sprite = power.PowerIcon;
        // Exactly one of the two icons is visible, chosen by IsPassive.
        powerIcon.gameObject.SetActive(!power.IsPassive);
        powerIconPassive.gameObject.SetActive(power.IsPassive);

        if (power.IsPassive)
        {
            powerCharge.gameObject.SetActive(false);
            powerChargeInfinity.gameObject.SetActive(false);

            powerButton.GetComponent<Image>().sprite = player.TileVisuals.TileImage.Sprite;
        }
        else
        {
            var playerLastUsedPower = game.TurnNumber == game.LocalPlayer.GetLastTurnPlayedOn(powerNumber)
                                      && power.CanUseOnlyUseOncePerTurn;

            //Set text
            if (player.GetChargesRemaining(powerNumber) < 0)
            {
                // A negative charge count shows the infinity marker instead of a number.
                powerCharge.gameObject.SetActive(false);
                powerChargeInfinity.gameObject.SetActive(true);
            }
            else
            {
                powerCharge.text = player.GetChargesRemaining(powerNumber).ToString();
                powerCharge.gameObject.SetActive(true);
                powerChargeInfinity.gameObject.SetActive(false);
            }

            
            //Set background
            powerButton.GetComponent<Image>().sprite = player.TileVisuals.TileImage.Sprite;
        }

        //Set click event
        powerButton.onClick.RemoveAllListeners();
        // The preceding clear keeps repeated updates from stacking handlers; the lambda captures
        // the player and both power numbers for the dialog.
        powerButton.onClick.AddListener(() =>
        {
            page.ShowDialog(player, powerNumber, globalPowerNumber);
        });

        powerButton.interactable = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Elements are raised before isPressed is cleared, because updateElements ignores calls
        // while not pressed; reversing the order would leave them lowered.
        updateElements(false);
        isPressed = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // isPressed is set first for the same reason, so the lowering takes effect.
        isPressed = true;
        updateElements(true);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Entering only re-lowers while still held, e.g. after dragging off and back on; hovering
        // without a press changes nothing.
        updateElements(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        updateElements(false);
    }

    private void updateElements(bool lowerState)
    {
        if(!isPressed)
        {
            return;
        }
        // Skipping when the state already matches keeps the translations from accumulating.
        if(lowerState != isLowered)
        {
            if (lowerState)
            {
                powerIcon.transform.Translate(new Vector3(iconDx, -iconDy));
                powerIconPassive.transform.Translate(new Vector3(iconDx, -iconDy));
                powerChargeInfinity.transform.Translate(new Vector3(chargeDx, -chargeDy));
                powerCharge.transform.Translate(new Vector3(chargeDx, -chargeDy));

                powerIcon.transform.localScale = downScaleIcon;
                powerIconPassive.transform.localScale = downScaleIcon;
                powerChargeInfinity.transform.localScale = downScaleCharge;
                powerCharge.transform.localScale = downScaleCharge;

            } else
            {
                powerIcon.transform.Translate(new Vector3(-iconDx, iconDy));
                powerIconPassive.transform.Translate(new Vector3(-iconDx, iconDy));
                powerChargeInfinity.transform.Translate(new Vector3(-chargeDx, chargeDy));
                powerCharge.transform.Translate(new Vector3(-chargeDx, chargeDy));

                powerIcon.transform.localScale = upScaleIcon;
                powerIconPassive.transform.localScale = upScaleIcon;
                powerChargeInfinity.transform.localScale = upScaleCharge;
                powerCharge.transform.localScale = upScaleCharge;
            }
            isLowered = lowerState;
        }
    }

}
