/*
 * Runs a popup for a word finder champion power: opening stores the power and shows the background
 * and start panel, and each frame forwards to the power's UpdateStep while one is held. UseIt
 * moves the power on a step.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class WordFinderPowerPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private GameObject wordFinderStartContainer;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;

        background.SetActive(true);
        this.GoToWordFinderStart();
    }

    public void ClosePopup()
    {
        background.SetActive(false);
        champPower = null;

        UIManager.Instance.Close(this);
    }   

    public void GoToWordFinderStart()
    {
        wordFinderStartContainer.SetActive(true);
    }

    public void Update()
    {
        if(champPower != null)
        {
            this.champPower.UpdateStep();
        }
    }

    public void UseIt()
    {
        this.champPower.NextStep();
        
    }

    public void Cancel()
    {
        // Unlike ClosePopup, this only steps the power back and leaves the popup open and the
        // power held.
        this.champPower.PreviousStep();
    }
}
