/*
 * Requests a 60 frame rate while the screen is touched or the left mouse button is held, except on
 * the in-game page. Once input stops, it drops the request after a cooldown taken from design
 * data.
 */
using UnityEngine;

public class HighFramerateController : MonoBehaviour {

    private bool isHighFrame;
    private float cooldown;

    private FrameRateRequest frr;

    private bool pressed;
    private bool inBounds;

    public bool IsHighFrame {
        set {
            // Setting the same value again does nothing, so Activate and Deactivate are not called
            // twice in a row through this property.
            if (isHighFrame == value) { return; }

            if (value) {
                frr.Activate();
            } else {
                frr.Deactivate();
            }

            isHighFrame = value;
        }
    }
    
    // Use this for initialization
    public void Start () {
        frr = new FrameRateRequest(60);
    }
    
    // Update is called once per frame
    void Update () {
        // A held left mouse button counts as one extra touch, so mouse input is treated like a
        // touch.
        int touchCount = Input.touchCount;
        touchCount += Input.GetMouseButton(0) ? 1 : 0;

        if (touchCount > 0) {
            if (!UIManager.Instance.IsPageActive(MenuPages.InGamePage)) {
                cooldown = GameManager.Instance.designInformation.HighFramerateCooldown;
                IsHighFrame = true;
            }
        } else if (cooldown > 0f) {
            cooldown -= Time.deltaTime;
        } else if (cooldown < 0f) {
            cooldown = 0f;
            IsHighFrame = false;
        }
    }

    public void StartHighFramerate() {
        if (UIManager.Instance.IsPageActive(MenuPages.InGamePage)) { return; }
        frr.Activate();
    }

    public void EndHighFramerate() {
        frr.Deactivate();
    }
}
