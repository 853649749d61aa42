/*
 * Popup for a champion power. Opening stores the power and shows its description, the background
 * and the start container. While the power is held, it is advanced every frame through UpdateStep,
 * and UseIt and Cancel step it forward or back. Closing hides the background, releases the power
 * to stop the updates and asks the UI manager to close this popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThreeLetterDetectorPowerPopup : MonoBehaviour
{
    [SerializeField] private GameObject background;
    [SerializeField] private GameObject threeLetterDetectorStartContainer;
    [SerializeField] private Text description;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;
        description.text = _power.Description;

        background.SetActive(true);

        GoToThreeLetterDetectorStart();
    }

    public void ClosePopup()
    {
        background.SetActive(false);
        champPower = null;
        UIManager.Instance.Close(this);
    }

    public void GoToThreeLetterDetectorStart()
    {
        threeLetterDetectorStartContainer.SetActive(true);
    }

    public void CloseContainer()
    {
        threeLetterDetectorStartContainer.SetActive(false);
    }

    public void Update()
    {
        if(champPower != null)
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
        champPower.PreviousStep();
    }
}
