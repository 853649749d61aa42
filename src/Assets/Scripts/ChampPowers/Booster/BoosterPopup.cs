/*
 * Drives the popup for a booster champ power through two screens: picking a rack tile, then
 * confirming. OpenPopup stores the power, Update advances its steps every frame while it is set,
 * and UseIt or Cancel move the power forward or back.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoosterPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private GameObject rackTileSelectContainer;
    [SerializeField]
    private GameObject confirmationContainer;
    [SerializeField]
    private Text description;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;
        description.text = _power.Description;

        background.SetActive(true);
        GoToSelectRackTile();
    }

    public void ClosePopup()
    {
        background.SetActive(false);
        // Clearing the power stops Update from advancing its steps once the popup has closed.
        champPower = null;

        UIManager.Instance.Close(this);
    }

    public void GoToSelectRackTile()
    {
        // The rack highlight is turned on only when the in-game page is active.
        UIManager.Instance.DoIfActive<InGamePage>(delegate(InGamePage page)
        {
            page.SetRackHighlightActive(true);
        });
        rackTileSelectContainer.SetActive(true);
        confirmationContainer.SetActive(false);
    }

    public void GoToConfirmation()
    {
        rackTileSelectContainer.SetActive(false);
        confirmationContainer.SetActive(true);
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
        // The power steps back before the popup closes, because ClosePopup clears the reference
        // this call needs.
        champPower.PreviousStep();
        ClosePopup();
    }
}
