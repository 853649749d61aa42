/*
 * Shows the dowsing rod popup, highlights the rack on the active in-game page, and ticks the
 * stored power each frame until ClosePopup clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DowsingRodPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;

        background.SetActive(true);

        UIManager.Instance.DoIfActive<InGamePage>((page) => {
            page.SetRackHighlightActive(true);
        });
    }

    public void ClosePopup()
    {
        background.SetActive(false);
        champPower = null;
    }

    public void Update()
    {
        if (champPower != null)
        {
            champPower.UpdateStep();
        }
    }
}
