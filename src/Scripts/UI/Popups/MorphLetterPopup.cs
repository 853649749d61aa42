/*
 * Hosts the three screens of a letter-morph champ power and keeps exactly one of them visible.
 * OpenPopup stores the power, shows the background and starts on the start screen. GoToTileSelect
 * and GoToLetterSelect switch screens, and the latter hands the power to the letter picker. While
 * a power is held, Update calls its UpdateStep each frame, and the use and cancel buttons step it
 * forward or back.
 */
using UnityEngine;

public class MorphLetterPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;

    [SerializeField]
    private GameObject startContainer;
    [SerializeField]
    private GameObject tileSelectContainer;
    [SerializeField]
    private MorphSelectLetterContainer letterSelectContainer;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;
        background.SetActive(true);
        GoToMorphLetterStart();
    }

    public void ClosePopup()
    {
        // Hides the background and drops the power, which stops the per-frame UpdateStep calls.
        background.SetActive(false);
        champPower = null;
    }

    public void GoToMorphLetterStart()
    {
        startContainer.SetActive(true);
        tileSelectContainer.gameObject.SetActive(false);
        letterSelectContainer.gameObject.SetActive(false);
    }

    public void GoToTileSelect()
    {
        tileSelectContainer.SetActive(true);
        startContainer.SetActive(false);
        letterSelectContainer.gameObject.SetActive(false);


    }

    public void GoToLetterSelect()
    {
        letterSelectContainer.gameObject.SetActive(true);
        // The held power must be a MorphLetter, because the cast yields null otherwise and the
        // picker reads its fields.
        letterSelectContainer.Init(champPower as MorphLetter);
        tileSelectContainer.SetActive(false);
        startContainer.SetActive(false);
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
        champPower.PreviousStep();
    }
}
