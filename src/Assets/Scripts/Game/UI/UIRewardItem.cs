/*
 * Shows one reward entry: either an item with its icon and quantity, or a letters-collection
 * letter drawn as owned. Each setter clears the other kind and redraws, so at most one part is
 * visible, and with neither set both parts are hidden. The context only chooses which item icon is
 * used.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRewardItem : MonoBehaviour
{
    public enum RewardContext { Default, Objective };

    public LettersCollectionLetter lettersCollectionLetter;
    public GameObject materialContainer;
    public Image materialImage;
    public Text materialAmount;

	private LettersCollectionItem rewardedLettersCollectionItem;
    private Item rewardedItem;
    private int rewardedQuantity;
    private RewardContext context;

    /// <summary>
    /// Redraws at once, so a context change applies to whatever reward is already set.
    /// </summary>
    public void SetRewardContext(RewardContext _context) {
        context = _context;
        UpdateUI();
    }

    public void SetLettersCollectionItem(LettersCollectionItem _rewardedLettersCollectionItem)
    {
        rewardedLettersCollectionItem = _rewardedLettersCollectionItem;
        rewardedItem = null;
        UpdateUI();
    }

    public void SetItem(Item _rewardeditem, int _rewardedQuantity)
    {
        rewardedItem = _rewardeditem;
        rewardedQuantity = _rewardedQuantity;
        rewardedLettersCollectionItem = null;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (rewardedItem != null) {
            // The Objective context uses the item's ObjectiveIcon, and any other context uses its
            // regular Icon.
            if (context == RewardContext.Objective) {
                materialImage.sprite = rewardedItem.ObjectiveIcon;
            }
            else {
                materialImage.sprite = rewardedItem.Icon;
            }
            materialAmount.text = rewardedQuantity.ToString();
            materialContainer.gameObject.SetActive (true);
        } else {
            materialContainer.gameObject.SetActive (false);
        }
        if (rewardedLettersCollectionItem != null) {
            lettersCollectionLetter.gameObject.SetActive (true);
            lettersCollectionLetter.backgroundImage.sprite = rewardedLettersCollectionItem.OwnedSprite;
            lettersCollectionLetter.letterOwned.text = rewardedLettersCollectionItem.DisplayLetter;
            // The owned letter text is shown and the unowned one hidden, so collection rewards
            // always appear as owned.
            lettersCollectionLetter.letterOwned.gameObject.SetActive (true);
            lettersCollectionLetter.letterUnowned.gameObject.SetActive (false);
        } else {
            lettersCollectionLetter.gameObject.SetActive (false);
        }
    }

}
