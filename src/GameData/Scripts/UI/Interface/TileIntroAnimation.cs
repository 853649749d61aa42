using UnityEngine;

// The intro of a rack tile: a tile flagged before it is shown grows into place as it appears.
public class TileIntroAnimation : MonoBehaviour
{
    public bool doAnimation;

    [SerializeField] private float duration = 0.2f;

    void OnEnable()
    {
        if (!doAnimation)
        {
            return;
        }
        doAnimation = false;

        Vector3 scale = transform.localScale;
        transform.localScale = Vector3.zero;
        StartCoroutine(UIUtils.ScaleObject(gameObject, scale, duration));
    }
}
