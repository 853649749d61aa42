/*
 * Walks a champion power through its steps in a popup. Opening stores the power and shows the
 * start view. GoToSwapTile switches to the tile view and expects the power to be a DoubleTriple.
 * Update ticks the power every frame while one is set. UseIt advances the power and Cancel steps
 * it back.
 */
using UnityEngine;
using UnityEngine.UI;

public class DoubleTriplePowerPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private GameObject doubleTripleStartContainer;
    [SerializeField]
    private GameObject doubleTripleTileContainer;
    [SerializeField]
    private Text selectText;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;
        background.SetActive(true);

        GoToDoubleTripleStart();
    }

    public void ClosePopup()
    {
        UIManager.Instance.Close(this);
    }

    public void GoToDoubleTripleStart()
    {
        doubleTripleStartContainer.SetActive(true);
        doubleTripleTileContainer.gameObject.SetActive(false);
    }

    public void GoToSwapTile()
    {
        doubleTripleTileContainer.gameObject.SetActive(true);
        doubleTripleStartContainer.SetActive(false);
        // If the power is not a DoubleTriple, the cast yields null and reading SelectTileText
        // throws.
        selectText.text = (champPower as DoubleTriple).SelectTileText;
    }

    public void Update()
    {
        if (champPower != null)
        {
            champPower.UpdateStep();
        }
    }

    public void UseIt()
    {
        champPower.NextStep();
    }

    public void Cancel()
    {
        // The popup is closed first, then the power is moved back a step.
        ClosePopup();
        champPower.PreviousStep();
    }
}
