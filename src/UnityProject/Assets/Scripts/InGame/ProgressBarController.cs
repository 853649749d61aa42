using UnityEngine;
using UnityEngine.UI;

// A bar whose fill follows `percent` (0..1): setting it animates the fill there, SnapPercent sets it at once.
public class ProgressBarController : MonoBehaviour
{
    public Image fillImage;

    [SerializeField]
    private float fillSpeed = 1f; // fill per second

    private float targetPercent;

    public float percent
    {
        get
        {
            return targetPercent;
        }
        set
        {
            targetPercent = Mathf.Clamp01(value);
        }
    }

    public void SnapPercent(float value)
    {
        percent = value;
        fillImage.fillAmount = targetPercent;
    }

    void Update()
    {
        float current = fillImage.fillAmount;
        float step = fillSpeed * UIUtils.DeltaTime();
        if (current < targetPercent)
        {
            fillImage.fillAmount = Mathf.Min(current + step, targetPercent);
        }
        else if (current > targetPercent)
        {
            fillImage.fillAmount = Mathf.Max(current - step, targetPercent);
        }
    }
}
