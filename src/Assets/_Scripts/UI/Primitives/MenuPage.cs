/*
 * Base behaviour for a menu page that registers itself with UIManager as the current page. Show
 * hides the page that was current, records this page and its id, and sets up a top bar if one is
 * attached. It then activates the container. The four public transition notifications forward to
 * virtual hooks that do nothing here, so subclasses add behaviour by overriding those hooks.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPage : MonoBehaviour
{
    [SerializeField]
    protected GameObject container;
    [SerializeField]
    private MenuPages pageId;

    public virtual void Show()
    {
        // The previous page is hidden before currentPage is overwritten, because after that the
        // only reference to it is gone.
        if (UIManager.Instance.currentPage != null)
        {
            UIManager.Instance.currentPage.Hide();
        }
        UIManager.Instance.currentPageId = pageId;
        UIManager.Instance.currentPage = this;
        // Only pages that also carry a UITopBar get it filled with the current user, and then
        // UIManager's shared top bar widget is hidden.
        UITopBar TopBar = GetComponent<UITopBar>();

        if (TopBar != null) {
            TopBar.Init(GameManager.Instance.userData.User);
            UIManager.Instance.HideTopBarWidget();
        }

        if (container != null)
        {
            container.SetActive(true);
        }
    }

    /// <summary>
    /// Does nothing here, so hiding the previous page in Show has an effect only when a subclass
    /// overrides this.
    /// </summary>
    public virtual void Hide()
    {
        
    }

    public virtual void GotNewUser(User user) {
        UIManager.Instance.UpdateCurrencies();
    }

    public UIBottomTabBar BottomTabBar {
        get {
            return GetComponentInChildren<UIBottomTabBar>();
        }
    }

    /// <summary>
    /// Defaults to true, and subclasses override it to report that the level-up modal must not be
    /// shown.
    /// </summary>
    public virtual bool CanShowLevelupModal() {
        return true;
    }

    public bool IsTransitionInFinished { get; private set; }

    public void TransitionInIsStarted()
    {
        OnTransitionInIsStarted();
    }

    public void TransitionInIsFinished()
    {
        IsTransitionInFinished = true;
        OnTransitionInIsFinished();
    }

    public void TransitionOutIsStarted()
    {
        OnTransitionOutIsStarted();
    }

    public void TransitionOutIsFinished()
    {
        OnTransitionOutIsFinished();
    }

    public virtual void OnTransitionInIsStarted()
    {

    }

    public virtual void OnTransitionInIsFinished()
    {

    }

    public virtual void OnTransitionOutIsStarted()
    {

    }

    public virtual void OnTransitionOutIsFinished()
    {

    }
}
