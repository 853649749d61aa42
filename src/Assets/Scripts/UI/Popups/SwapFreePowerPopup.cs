/*
 * Popup that drives a champion power through its steps. Opening stores the power, shows its
 * description and background, hides the swap view and disables the swap button. While a power is
 * held, it is advanced every frame through UpdateStep. UseIt and Cancel move it forward or back,
 * and Cancel also hides the popup and releases the power.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwapFreePowerPopup : MonoBehaviour
{
    [SerializeField] private GameObject background;
    [SerializeField] private GameObject swapContainer;
    [SerializeField] private Text description;
    [SerializeField] private Button swapButton;
    [SerializeField] private Text canSwapText;
    [SerializeField] private Text canNotSwapText;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;
        description.text = _power.Description;

        background.SetActive(true);

        swapContainer.SetActive(false);
        UpdateSwapButton(false);
    }

    public void ClosePopup()
    {
        background.SetActive(false);
        champPower = null;
    }

    public void GoToSwapView()
    {
        swapContainer.gameObject.SetActive(true);
    }

    public void Update()
    {
        // ClosePopup sets the power to null, and that stops these per-frame updates.
        if(champPower != null)
        {
            champPower.UpdateStep();
        }
    }

    public void UpdateSwapButton(bool enabled)
    {
        swapButton.interactable = enabled;
        canSwapText.gameObject.SetActive(enabled);
        canNotSwapText.gameObject.SetActive(!enabled);
    }

    public void UseIt()
    {
        champPower.NextStep();
    }

    public void Cancel()
    {
        champPower.PreviousStep();
        ClosePopup();
    }
}
