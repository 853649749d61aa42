/*
 * Shows a champion's level-up popup. Open stores the champ and its new level, builds reward tiles
 * for that level, and previews the first reward of the next level. It then starts a coroutine that
 * fades in the XP bar, fills it, flashes the glow, changes the shown level from old to new (or
 * "Max"), and fades in the collect button, rewards and message. Close grants the same level's
 * reward, spawns doobers, tracks analytics, closes the popup, records the level-up, calls
 * UpdateUserDetails and raises OnLevelupClosed. Open must run before Close, because Close reads
 * the champ and newLevel fields that Open sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChampLevelUpPopup : MonoBehaviour
{
  // number vars
  private int newLevel;
  private ItemGroup reward;
  private Champ champ;

  // GO vars
  public GameObject rewardContainer;

  // Prefabs
  public UIRewardItem uiRewardItemPrefab;

  // image components
  public ChampSprite ChampImage;

  // text components
  public Text ChampMessage;
  public Image ChampMessageRewardItem;
  public Text ChampMessageQuantity;
  public Text levelNumberText;
  public Image levelGlow;

  // controllers
  public ProgressBarController levelBarController;

  // ui components
  public Text LevelUpLabel;
  public CanvasGroup XPBarGroup;
  public CanvasGroup MessageGroup;
  public CanvasGroup CollectButtonGroup;
  public CanvasGroup RewardsGroup;
  public Text CollectButtonText;

  // container vars
  private float z;
  private float z2;
  private float z3;
  private List<UIRewardItem> rewardItems;
  
  public void Open(Champ _champ, int _level)
  {
    champ = _champ;
    newLevel = _level;

    SoundManager.PlaySoundForTrigger(SoundEffectTrigger.LevelUp);

    Skin skin = GameManager.Instance.userData.User.GetEquippedSkin(champ);
    ChampImage.SetSkin(skin);
    ChampImage.SetDance();

    SetUpRewards();

    LevelUpLabel.text = champ.champName;
    // The previous level is shown first: for _level 5 the text reads "4" until Animate writes "5"
    // after the glow fades in.
    levelNumberText.text = (newLevel - 1).ToString();

    // The next level is previewed only while below the max level. With a max of 10 and newLevel
    // 10, the list is empty and the "Congratulations!" branch runs.
    List<Tuple<Item, int>> itemsDisplay = newLevel < GameManager.Instance.champLevelCurveManager.GetMaxLevel()
      ? GameManager.Instance.champLevelCurveManager.GetRewardForLevel(newLevel + 1).GetItemsDisplay()
      : new List<Tuple<Item, int>>();
    if (itemsDisplay.Count > 0)
    {
      // Only the first display entry of the next level's reward is previewed, with its quantity.
      ChampMessageRewardItem.sprite = itemsDisplay[0].Item1.Icon;
      ChampMessageQuantity.text = itemsDisplay[0].Item2.ToString();
      ChampMessage.text = "Get this and more at Level " + (newLevel + 1) + "!";

      ChampMessageRewardItem.gameObject.SetActive(true);
      ChampMessageQuantity.gameObject.SetActive(true);
    }
    else
    {
      ChampMessage.text = "Congratulations!";
      ChampMessageRewardItem.gameObject.SetActive(false);
      ChampMessageQuantity.gameObject.SetActive(false);
    }
    

    // This starts after SetUpRewards has filled rewardItems, which Animate reads when it fades in
    // the rewards group.
    StartCoroutine(Animate());
  }

  private IEnumerator Animate()
  {
    XPBarGroup.alpha = 0;
    MessageGroup.alpha = 0;
    CollectButtonGroup.alpha = 0;
    RewardsGroup.alpha = 0;
    levelGlow.color = new Color(1,1,1,0);
    levelBarController.percent = 0;
    // Everything starts hidden and waits one frame before the fades begin. Each loop below adds
    // the frame time to t, so each phase takes about its duration in seconds.
    yield return new WaitForEndOfFrame();

    float t = 0;
    float duration = 1;
    while (t < duration)
    {
      t += Time.deltaTime;
      XPBarGroup.alpha = t / duration;
      yield return new WaitForEndOfFrame();
    }

    yield return new WaitForSeconds(0.1f);

    t = 0;
    duration = 1;
    while (t < duration)
    {
      t += Time.deltaTime;
      levelBarController.percent = t / duration;
      yield return new WaitForEndOfFrame();
    }

    yield return new WaitForSeconds(0.1f);

    t = 0;
    duration = 0.3f;
    while (t < duration)
    {
      t += Time.deltaTime;
      levelGlow.color = new Color(1,1,1,t/duration);
      yield return new WaitForEndOfFrame();
    }

    levelNumberText.text = newLevel.ToString();

    // At or above the max level, "Max" replaces the number written just above.
    if (newLevel >= GameManager.Instance.champLevelCurveManager.GetMaxLevel())
    {
      levelNumberText.text = "Max";
    }

    yield return new WaitForSeconds(0.05f);
    
    // The glow is switched off 0.05 seconds after the level number changes, which gives a short
    // flash.
    levelGlow.color = new Color(1,1,1,0);

    yield return new WaitForSeconds(0.5f);

    t = 0;
    duration = 0.2f;
    while (t < duration)
    {
      t += Time.deltaTime;
      CollectButtonGroup.alpha = t / duration;
      // With no reward tiles, the rewards group stays fully transparent while the button fades in.
      if (rewardItems.Count > 0)
      {
        RewardsGroup.alpha = t / duration;
      }
      yield return new WaitForEndOfFrame();
    }

    yield return new WaitForSeconds(0.1f);

    t = 0;
    duration = 0.2f;
    while (t < duration)
    {
      t += Time.deltaTime;
      MessageGroup.alpha = t / duration;
      yield return new WaitForEndOfFrame();
    }
  }

  private void SetUpRewards()
  {
    // The list is created on first use. Tiles from an earlier Open are destroyed, so reopening the
    // popup does not stack old tiles.
    if (rewardItems == null)
    {
      rewardItems = new List<UIRewardItem>();
    }

    foreach (UIRewardItem item in rewardItems)
    {
      Destroy(item.gameObject);
    }

    rewardItems.Clear();

    reward = GameManager.Instance.champLevelCurveManager.GetRewardForLevel(newLevel);

    if (reward.Items.Count > 0)
    {
      List<Tuple<Item, int>> itemsDisplay = reward.GetItemsDisplay();
      foreach (Tuple<Item, int> item in itemsDisplay)
      {
        UIRewardItem i = Instantiate(uiRewardItemPrefab);
        i.SetItem(item.Item1, item.Item2);
        i.gameObject.transform.SetParent(rewardContainer.transform, false);
        i.transform.localScale = new Vector3(0.9f, 0.9f, 1);
        i.gameObject.SetActive(true);
        rewardItems.Add(i);
      }
    }

    // With no tiles, the collect button reads "Yay!" instead of its existing text.
    if (rewardItems.Count == 0)
    {
      CollectButtonText.text = "Yay!";
    }
  }

  public void Close()
  {
    // The reward is fetched again for newLevel and granted once, with a multiplier of 1, only when
    // it has items.
    reward = GameManager.Instance.champLevelCurveManager.GetRewardForLevel(newLevel);
    if(reward.Items.Count > 0)
    {
      GameManager.Instance.userData.User.AddItemGroup(reward, 1);
      UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(reward, 1);
    }

    // Analytics are tracked even when the reward has no items.
    AnalyticsManager.Instance.TrackChampLevelUp(GameManager.Instance.userData.User, champ, reward);
    UIManager.Instance.ClosePopup(MenuPopups.ChampLevelUpPopup);

    GameManager.Instance.userData.User.ChampDidLevelUp(champ, newLevel);

    GameManager.Instance.userData.UpdateUserDetails();
    
    // The event is invoked only when it has a handler, since a delegate with no subscribers is
    // null.
    if (GameManager.Instance.eventManager.OnLevelupClosed != null)
    {
      GameManager.Instance.eventManager.OnLevelupClosed.Invoke();
    }
  }
}
