using System.Collections;
using UnityEngine;

// Animates UIManager's page changes and popups. A page change slides the new page in over the old one, calls both
// pages' transition callbacks and destroys the old page once it is out (after the new page's Show has hidden it).
// A popup grows in when shown and shrinks away, then is destroyed, when closed.
public class PageTransitionManager : MonoBehaviour
{
    [SerializeField]
    private float pageTransitionDuration = 0.25f;
    [SerializeField]
    private float popupTransitionDuration = 0.15f;

    public void AnimateTransition(MenuPages fromPage, MenuPages toPage, MenuPage oldPage, MenuPage newPage)
    {
        StartCoroutine(DoTransition(fromPage, toPage, oldPage, newPage));
    }

    private IEnumerator DoTransition(MenuPages fromPage, MenuPages toPage, MenuPage oldPage, MenuPage newPage)
    {
        // Pages later in the menu order come in from the right, earlier ones from the left
        Vector3 offset = new Vector3(toPage >= fromPage ? Screen.width : -Screen.width, 0f, 0f);
        Vector3 newPagePosition = newPage.transform.localPosition;
        Vector3 oldPagePosition = oldPage.transform.localPosition;
        // The new page starts one screen width to the side and the old page travels the same width
        // the other way, so they move as one.
        newPage.transform.localPosition = newPagePosition + offset;

        // Both start callbacks run before any movement.
        oldPage.TransitionOutIsStarted();
        newPage.TransitionInIsStarted();

        StartCoroutine(UIUtils.MoveObjectToLocal(oldPage.gameObject, oldPagePosition - offset, pageTransitionDuration));
        // Only the new page's move is awaited. Both share pageTransitionDuration, so the old page
        // is out by then.
        yield return StartCoroutine(UIUtils.MoveObjectToLocal(newPage.gameObject, newPagePosition, pageTransitionDuration));

        oldPage.TransitionOutIsFinished();
        // The old page is destroyed here, before the new page's finish callback.
        Destroy(oldPage.gameObject);
        newPage.TransitionInIsFinished();
    }

    public void AnimatePopup(MenuPopups popupType, GameObject popup)
    {
        Vector3 scale = popup.transform.localScale;
        // The popup starts at 80% of its size, so one at scale 1 grows from 0.8 to 1 over 0.15 s
        // by default.
        popup.transform.localScale = scale * 0.8f;
        StartCoroutine(UIUtils.ScaleObject(popup, scale, popupTransitionDuration));
    }

    public void AnimateClosePopup(MenuPopups popupType, GameObject popup)
    {
        StartCoroutine(DoClosePopup(popup));
    }

    private IEnumerator DoClosePopup(GameObject popup)
    {
        // It shrinks to 80% of its scale at close time, then is destroyed.
        yield return StartCoroutine(UIUtils.ScaleObject(popup, popup.transform.localScale * 0.8f, popupTransitionDuration));
        Destroy(popup);
    }
}
