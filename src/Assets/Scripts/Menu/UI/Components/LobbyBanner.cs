/*
 * A looping carousel that builds one cell and one bullet per banner element and cycles through
 * them. The base scroller's offset reaches OnScroll, which turns it into a fractional visualIndex;
 * UpdateUI then places only the centered cell and its neighbour, wrapping indices by the cell
 * count. PassiveScroll waits, then eases to the next index. Dragging stops that, and releasing
 * either snaps to the nearest cell or flings one cell along the momentum. OnAnimationComplete then
 * records currentIndex and restarts auto-advance, with runningAnim holding the coroutine a drag
 * must stop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;

public class LobbyBanner : HorizontalScroller {
  
  private List<BannerElement> allElements = new List<BannerElement>();
  private List<LobbyBannerCell> bannerCells = new List<LobbyBannerCell>();
  private List<Image> bannerBullets = new List<Image>();

  private float totalWidth;
  private float cellWidth;

  private float visualIndex;
  private int currentIndex;

  private Vector3 focusedCellOrigin;

  private float bannerShowDuration;
  private float bannerSlideDuration;

  [SerializeField]
  private LobbyBannerCell elementPrefab;

  [SerializeField]
  private GameObject bannerBulletsContainer;

  [SerializeField]
  private Image bannerBullet;

  [SerializeField]
  private Color selectedBulletColor;

  [SerializeField]
  private Color unselectedBulletColor;

  private IEnumerator runningAnim;

  /// <summary>
  /// Stops every coroutine on this component, including auto-advance, before the rebuild so old
  /// animations never run against new cells.
  /// </summary>
  public void Init() {
    bannerShowDuration = GameManager.Instance.designInformation.BannerShowDuration;
    bannerSlideDuration = GameManager.Instance.designInformation.BannerSlideDuration;

    StopAllCoroutines();
    StartCoroutine(RealInit());

  }

  private IEnumerator RealInit() {

    // Waits one frame; the prefab's rect width is read after this wait.
    yield return null;

    // clean up old banners
    foreach (LobbyBannerCell banner in bannerCells) {
      Destroy (banner.gameObject);
    }
    foreach (Image bullet in bannerBullets) {
      Destroy (bullet.gameObject);
    }
    bannerCells.Clear();
    bannerBullets.Clear();

    totalWidth = 0;

    visualIndex = 0;
    currentIndex = 0;
    // The prefab's resting position is where the focused cell sits; UpdateUI offsets every visible
    // cell from it.
    focusedCellOrigin = elementPrefab.transform.localPosition;

    // totalWidth grows by one cellWidth per element, e.g. 3 banners of width 600 give 1800.
    cellWidth = elementPrefab.GetComponent<RectTransform>().rect.width;

    // Clones copy the prefab's active state, so it is enabled while cloning and disabled again
    // afterwards so the template itself stays hidden.
    elementPrefab.gameObject.SetActive(true);

    allElements = BannerManager.Instance.GetElements ();

    // create new ones
    foreach (BannerElement element in allElements) {
      LobbyBannerCell banner = (LobbyBannerCell)GameObject.Instantiate (elementPrefab);
      banner.Init(element);
      banner.tapAction = onBannerTapped;
      // Passing false keeps the prefab's local layout values under the new parent instead of
      // preserving world position.
      banner.transform.SetParent(elementPrefab.transform.parent.transform, false);
      bannerCells.Add(banner);
      totalWidth+=cellWidth;

      Image bullet = (Image)GameObject.Instantiate (bannerBullet);
      bullet.gameObject.SetActive(true);
      bullet.color = unselectedBulletColor;
      bannerBullets.Add(bullet);
      bullet.transform.SetParent(bannerBulletsContainer.transform, false);

    }

    bannerBulletsContainer.transform.SetAsLastSibling();

    // Guards the empty case; otherwise the first bullet matches visualIndex 0.
    if (bannerBullets.Count > 0) {
      bannerBullets[0].color = selectedBulletColor;
    }

    bannerBullet.gameObject.SetActive(false);
    elementPrefab.gameObject.SetActive(false);

    // Inertia is off because flings are resolved in OnEndDrag by an eased move of exactly one
    // cell.
    OnChangeCallback = OnScroll;
    UseInertia = false;
    UpdateUI();

    // start animation
    runningAnim = PassiveScroll();
    StartCoroutine(runningAnim);

  }

  public void OnScroll(float offset) {

    // With zero or one cell there is nothing to cycle, so bullets and positions stay as built.
    if (bannerCells.Count <= 1) {
      return;
    }

    // A negative offset means moving forward, e.g. offset -1200, totalWidth 1800, 3 cells gives
    // visualIndex 2.0.
    visualIndex = -offset / totalWidth * bannerCells.Count;

    // calculate which element to focus
    int focusedIndex = (Mathf.RoundToInt (visualIndex) % bannerCells.Count + bannerCells.Count) % bannerCells.Count;

    // focus on current bullet
    for (int i = 0; i < bannerCells.Count; ++i) {
      bannerBullets[i].color = (i == focusedIndex) ? selectedBulletColor : unselectedBulletColor;
    }

    UpdateUI();

  }

  public override void OnDrag(PointerEventData eventData) {

    base.OnDrag (eventData);

    if (runningAnim != null) {
      StopCoroutine(runningAnim);
      runningAnim = null;
    }

  }

  public override void OnEndDrag(PointerEventData eventData) {

    base.OnEndDrag (eventData);

    // Slow releases snap to the nearest cell. Otherwise the move goes one cell from currentIndex,
    // timed at the release speed, e.g. target 2, visualIndex 1.3, cellWidth 600, momentum -1400
    // gives 420 units over 0.3 s.
    if (Mathf.Abs (momentum) < 800) {
      runningAnim = SnapBack();
    } else {
      int desiredIndex = (momentum > 0) ? currentIndex - 1 : currentIndex + 1;
      float delta = (desiredIndex - visualIndex) * cellWidth;
      float duration = Math.Abs(delta / momentum);

     runningAnim = scrollToIndex(desiredIndex, duration);
    }

    UIUtils.StartCoroutineHF(this, runningAnim);
  }

  IEnumerator SnapBack() {
    // Rounds to the nearest index (1.3 gives 1, 1.6 gives 2), and the duration in seconds equals
    // the distance in cells.
    int desiredIndex = (int) Mathf.Floor(visualIndex + 0.5f);
    float delta = desiredIndex - visualIndex;
    float duration = Math.Abs(delta);

    // Reassigning runningAnim to the inner coroutine lets a later drag stop the actual motion.
    runningAnim = this.scrollToIndex(desiredIndex, duration);
    yield return StartCoroutine(runningAnim);
  }

  IEnumerator scrollToIndex(int desiredIndex, float duration) {
    // The distance is fixed at the start, and a higher index means a more negative offset, hence
    // the subtraction.
    float delta = (desiredIndex - visualIndex) * cellWidth;
    float startOffset = this.CurrentOffset;

    float curT = 0;

    while (curT < duration) {
      float normT = curT/duration;
      SetOffset (UIUtils.EaseOutFloat(startOffset, startOffset - delta , normT));
      yield return null;
      curT += UIUtils.DeltaTime();
    }

    // The loop ends before normT reaches 1, so this lands exactly on the target cell.
    SetOffset(startOffset - delta);

    OnAnimationComplete ();
  }

  IEnumerator PassiveScroll() {
    yield return new WaitForSeconds(bannerShowDuration);

    // After a snap visualIndex is whole, so 2.0 becomes 3; indices keep growing and cells are
    // picked by modulo.
    int nextIndex = (int)(visualIndex + 1);
    runningAnim = scrollToIndex(nextIndex, bannerSlideDuration);
    yield return UIUtils.StartCoroutineHF(this, runningAnim);
  }

  private void OnAnimationComplete() {
    currentIndex = (int) Mathf.Floor (visualIndex + 0.5f);
    runningAnim = PassiveScroll();
    StartCoroutine(runningAnim);
  }

  /// <summary>
  /// Left empty so nothing moves cells per frame; positioning happens only in OnScroll and
  /// UpdateUI.
  /// </summary>
  public override void Update() {

  }

  public void UpdateUI() {

    if (bannerCells.Count <= 1) {
      return;
    }

    // figure our animation direction
    int closestIndex = (int)Mathf.Floor (visualIndex + 0.5f);
    // For 1.3 the closest index is 1 and the neighbour is 2; for 1.7 the closest is 2 and the
    // neighbour is 1.
    bool movingLeft = visualIndex < closestIndex;

    int adjacentIndex = movingLeft ? closestIndex - 1 : closestIndex + 1;

    int count = bannerCells.Count;

    LobbyBannerCell centerBanner = bannerCells[(closestIndex % count + count) % count];
    LobbyBannerCell adjacentBanner = bannerCells[(adjacentIndex % count + count) % count];

    // activate only close items
    foreach (LobbyBannerCell banner in bannerCells) {
      // Only two cells are ever visible; all others are disabled.
      bool shouldBeActive = (banner == centerBanner || banner == adjacentBanner);
      banner.gameObject.SetActive (shouldBeActive);
    }

    // update position of elements
    float deltaT = closestIndex - visualIndex;
    Vector3 centerPosition = new Vector3(focusedCellOrigin.x + (cellWidth * deltaT), focusedCellOrigin.y, focusedCellOrigin.z);
    centerBanner.transform.localPosition = centerPosition;

    float adjacentDelta = movingLeft ? -cellWidth : cellWidth;
    adjacentBanner.transform.localPosition = new Vector3(centerPosition.x + adjacentDelta, centerPosition.y, centerPosition.z);

  }

  public void onBannerTapped(BannerElement element) {

    // Without a bottom tab bar the tap does nothing, and no analytics event is sent.
    UIBottomTabBar bottomTabBar = UIManager.Instance.GetActivePage().BottomTabBar;

    if (!bottomTabBar) {
      return;
    }

    if (element.type == BannerType.Champ) {
      bottomTabBar.OnShopButton();
      // Opens the shop tab, then selects the item only if ShopPage is the active page.
      UIManager.Instance.DoIfActive((ShopPage page) => {
        Champ champ = ChampManager.Instance.ChampForId(element.objectId);
        page.SelectChamp(champ);
      });

    } else if (element.type == BannerType.Skin) {
      
      bottomTabBar.OnShopButton();
      UIManager.Instance.DoIfActive((ShopPage page) => {
        Skin skin = SkinManager.Instance.SkinForId(element.objectId);
        page.SelectSkin(skin);
      });

    } else if (element.type == BannerType.Mission) {

      bottomTabBar.OnObjectivesButton();

    } else if (element.type == BannerType.Friend) {

      bottomTabBar.OnFriendsButton();

    } else if (element.type == BannerType.Clubs) {

      bottomTabBar.OnClubButton();
    } else if (element.type == BannerType.Collection) {

      bottomTabBar.OnObjectivesButton();
      UIManager.Instance.DoIfActive((ObjectiveListPage page) => {
        page.OnClickLettersCollectionButton();

      });

    } else if (element.type == BannerType.IAP) {
      // Skips opening a second IAP popup; Show receives 0 for hard currency and 1 for anything
      // else.
      if (!UIManager.Instance.IsPopupActive(MenuPopups.IapPopup)) {
        IapsPage page = UIManager.Instance.ShowPopup(MenuPopups.IapPopup).GetComponent<IapsPage>();
        page.Show(element.objectId == Item.HardCurrency ? 0 : 1);
      }

    } else if (element.type == BannerType.Tutorial) {

      Champ champToTeach = ChampManager.Instance.ChampForId(element.objectId);
      // Enters the game state with the champ passed under the "tutorial" key.
      GameManager.Instance.stateMachine.ChangeState(GameStates.Game, new Dictionary<string, object>() { { "tutorial", champToTeach } });

    } else if (element.type == BannerType.StoryMode) {

      UIManager.Instance.DoIfActive((MainPage page) => {
        page.OnStoryModeButton(3);
      });
    }

    // Sent for every tap that gets past the tab bar check, including types matched by no branch.
    AnalyticsManager.Instance.TrackBannerTapped(GameManager.Instance.userData.User, element.bannerId);

  }

}
