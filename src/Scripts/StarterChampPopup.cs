/*
 * Init starts everything: it looks up the champ, fills the icon and name, tracks the showing and
 * starts AssignStarterChamp on this popup. After the wait, the coroutine grants one of the champ's
 * item, records it as the starter and the last bought champ, and saves the user. It then closes
 * the popup and starts the first-time slides if MainPage is active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// A new player's first champ: shows the starter champ (DesignInformation.StarterChamp), gives it to the player
// after DesignInformation.StarterChampDelay, then leads into the first-time slides of the games list.
public class StarterChampPopup : MenuPopup
{
    [SerializeField]
    private Image champImage;
    [SerializeField]
    private Text champName;

    private Champ starterChamp;

    public void Init()
    {
        starterChamp = ChampManager.Instance.ChampForId(GameManager.Instance.designInformation.StarterChamp);
        champImage.sprite = starterChamp.ChampIcon;
        champName.text = starterChamp.champName;

        AnalyticsManager.Instance.TrackShowChooseStarterChamp(GameManager.Instance.userData.User);

        StartCoroutine(AssignStarterChamp());
    }

    private IEnumerator AssignStarterChamp()
    {
        yield return new WaitForSeconds(GameManager.Instance.designInformation.StarterChampDelay);

        User user = GameManager.Instance.userData.User;
        // The champ is granted as an item looked up by the champ's id.
        user.AddQuantityForItem(GameManager.Instance.itemManager.getItemById(starterChamp.ChampId), 1);
        user.StarterChampId = starterChamp.ChampId;
        user.LastBoughtChamp = starterChamp;
        user.HasStarterChamp = true;
        AnalyticsManager.Instance.TrackChampAutoAssigned(user, starterChamp);
        // The save is sent without waiting for it; the popup closes right after.
        GameManager.Instance.saveStateManager.UpdateUser(user, () => { });

        UIManager.Instance.Close(this);
        UIManager.Instance.DoIfActive((MainPage page) => { page.DoStartFtueSlides(); });
    }
}
