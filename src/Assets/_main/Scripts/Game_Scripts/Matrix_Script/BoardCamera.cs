/*
 * Drives a perspective board camera that zooms and pans over a square grid of tiles from touch
 * input. SetOrthoSize must run first: it derives the zoomed-out and zoomed-in field-of-view values
 * from the grid size, sets the zoom range, creates the touch history and marks the camera
 * initialized, and until then Update does nothing. Each frame Update runs at most one of these: an
 * animated zoom, a two-finger pinch, a double-tap zoom toggle, or one-finger panning with inertia.
 * The movement paths finish through OrthographicBounds, which recomputes the allowed area and
 * clamps the position. UpdateCamera ties camera distance, padding and field of view to the current
 * zoom, and the motion flags hold a 60 fps frame-rate request for as long as they are true.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BoardCamera : MonoBehaviour {
    /// <summary>
    /// Filled in Awake from the Camera component on the same GameObject.
    /// </summary>
    public Camera boardCam { get; private set; }
    /// <summary>
    /// One pan sample, holding a screen position and the time it was taken, used on release to
    /// estimate fling speed.
    /// </summary>
    public struct TouchData {
        public float timestamp;
        public Vector3 touchPosition;
        public TouchData(float time, Vector3 pos) {
            timestamp = time;
            touchPosition = pos;
        }
    }
    /// <summary>
    /// Orthographic size for aspect 1 or wider; portrait aspects divide by the aspect so the
    /// board's width still fits.
    /// </summary>
    [SerializeField] float referenceOrthoSize = 7.7f;
    [SerializeField] float zoomOutCameraZ = 10.0f;
    [SerializeField] float zoomInCameraZ = 5.0f;
    [SerializeField] float paddingZoomOut;
    [SerializeField] float paddingZoomIn;
    [SerializeField] float zoomInTilesToShowDesired = 8.5f;
    /// <summary>
    /// Overwritten by SetOrthoSize: small boards use their own size, larger ones use
    /// zoomInTilesToShowDesired.
    /// </summary>
    [SerializeField] float zoomInTilesToShow = 8.5f;
    // Private variables

    private float baseOrthoSize;

    private float zoomedOutFov;
    private float zoomedInFov;
    private float maximumZoom;
    private float minimumZoom;
    /// <summary>
    /// Kept within [minimumZoom, maximumZoom] by SetCurrentZoom; minimumZoom (1) means fully zoomed
    /// out.
    /// </summary>
    private float currentZoom;

    private Vector3 lastPinchWorldPos;
    private Vector3 lastPinchScreenPos;
    /// <summary>
    /// Computed once from the full screen size, not from the camera's viewport rect.
    /// </summary>
    private Vector3 screenCenter;
    [SerializeField] float pinchSensitivity;
    [SerializeField] float pinchThreshold;

    [SerializeField] float zoomTime;
    [SerializeField] float doubleTapThreshold;

    /// <summary>
    /// Only stops one-finger panning and inertia, because CheckForPan returns early; pinch and
    /// double tap still run.
    /// </summary>
    [HideInInspector] public bool lockCamera;
    [SerializeField] public int scrollingFramerate;

    public Vector3 zoomOffset;

    // Inertia
    Vector2 momentum;

    Vector3 startPosition;
    /// <summary>
    /// Centered on startPosition; its size is how far the view center may travel before the board
    /// edge comes into view.
    /// </summary>
    Bounds bounds;

    Vector3 lastPosition;
    Vector3 zoomTargetPosition;

    bool isInitialized;

    bool underInertia {
        get { return _underInertia; }
        set { setFrameRateHelper(ref _underInertia, value, "BoardCameraInertia"); }
    } bool _underInertia;

    bool isZoomingIn {
        get { return _isZoomingIn; }
        set { setFrameRateHelper(ref _isZoomingIn, value, "BoardCameraZoomIn"); }
    } bool _isZoomingIn;

    bool isZoomingOut {
        get { return _isZoomingOut; }
        set { setFrameRateHelper(ref _isZoomingOut, value, "BoardCameraZoomOut"); }
    } bool _isZoomingOut;

    bool isMultitouch {
        get { return _isMultitouch; }
        set { setFrameRateHelper(ref _isMultitouch, value, "BoardCameraMultitouch"); }
    } bool _isMultitouch;

    bool isPanning {
        get { return _isPanning; }
        set { setFrameRateHelper(ref _isPanning, value, "BoardCameraPanning"); }
    } bool _isPanning;

    /// <summary>
    /// Acts only when the value changes, so setting the same value again adds no second request.
    /// Each flag uses its own key, so requests from several active flags are held and released
    /// separately.
    /// </summary>
    void setFrameRateHelper(ref bool variable, bool value, string frameRateString) {
        if (variable == value) return;
        if (value) UIManager.Instance.FrameRateManager.RequestFrameRate(frameRateString, 60);
        else UIManager.Instance.FrameRateManager.RemoveFrameRateRequest(frameRateString);
        variable = value;
    }

    void ResetInertia() {
        underInertia = false;
        momentum = Vector2.zero;
    }

    /// <summary>
    /// The history keeps at most 4 samples; the oldest is dropped once a fifth arrives.
    /// </summary>
    const int historySize = 4;
    List<TouchData> touchHistory;

    void AddToHistory(float time, Vector3 screenPos) {
        touchHistory.Add(new TouchData(time, screenPos));
        if (touchHistory.Count > historySize) {
            touchHistory.RemoveAt(0);
        }
    }

    private void Awake() {
        this.boardCam = this.GetComponent<Camera>();
        // Only x and y of this are used as the board center; z is replaced whenever a zoom-out
        // target is built from it.
        this.startPosition = new Vector3(0, 0, -10);
        this.screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f);
    }

    /// <summary>
    /// A new rect changes the camera aspect, so the field of view and orthographic size are
    /// recomputed using the matrixSize from the last SetOrthoSize call.
    /// </summary>
    public void SetViewport(float x, float y, float width, float height) {
        this.boardCam.rect = new Rect(x, y, width, height);
        UpdateCamera();
        SetOrthoSize(this.matrixSize);
    }

    public void SetPositionToOrig() {
        boardCam.transform.localPosition = this.startPosition;
    }

    float matrixSize;
    float matrixWorldWidth;

    /// <summary>
    /// Boards of 9 tiles or fewer fit fully in the zoomed-in view, so zoomInTilesToShow equals
    /// matrixSize and maximumZoom collapses to minimumZoom, which turns off double-tap zooming. The
    /// 9.0001 threshold allows for float error.
    /// </summary>
    public void SetOrthoSize(float _matrixSize) {
        this.matrixSize = _matrixSize;
        if (matrixSize <= 9.0001f) {
            this.zoomInTilesToShow = matrixSize;
        } else {
            this.zoomInTilesToShow = zoomInTilesToShowDesired;
        }

        if (boardCam.aspect < 1) {
            boardCam.orthographicSize = referenceOrthoSize / boardCam.aspect;
        } else {
            boardCam.orthographicSize = referenceOrthoSize;
        }

        // FOV and orthosize values are chosen to match at zoomed out camera z
        float d = this.zoomOutCameraZ;
        float w = matrixSize + (2 * paddingZoomOut);
        // Unity's fieldOfView is vertical, so the vertical extent needed is w itself, or w /
        // aspect when portrait. Example: matrixSize 15, paddingZoomOut 0.5, d 10, aspect 1 gives w
        // 16, w2 8, atan2(8, 10) ≈ 38.7°, FOV ≈ 77.3°.
        float W = Mathf.Max(w, w / boardCam.aspect);
        float w2 = W / 2;
        float theta2 = Mathf.Atan2(w2, d);
        float zoomedOutFov = 2 * theta2 * (180f / Mathf.PI);

        // The same formula at the closer zoomed-in distance, showing only zoomInTilesToShow tiles.
        d = this.zoomInCameraZ;
        var w_ = this.zoomInTilesToShow;
        var W_ = Mathf.Max(w_, w_ / boardCam.aspect);
        var w2_ = W_ / 2f;
        float theta2_ = Mathf.Atan2(w2_, d);
        var zoomedInFov = 2 * theta2_ * (180f / Mathf.PI);

        this.zoomedOutFov = zoomedOutFov;
        this.zoomedInFov = zoomedInFov;
        this.baseOrthoSize = boardCam.orthographicSize;
        boardCam.fieldOfView = zoomedOutFov;

        minimumZoom = 1;
        // Example: matrixSize 15, paddingZoomIn 0.5, zoomInTilesToShow 8.5 gives maximumZoom = 16
        // / 8.5 ≈ 1.88.
        if (this.zoomInTilesToShow == matrixSize)
            maximumZoom = minimumZoom;
        else
            maximumZoom = (matrixSize + (2 * paddingZoomIn)) / zoomInTilesToShow;
        currentZoom = minimumZoom;

        startPosition = new Vector3(0, 0, -10);

        isInitialized = true;
        // Clearing these flags releases any frame-rate requests a zoom still held.
        isZoomingOut = false;
        isZoomingIn = false;

        // Created here, so a pan before the first SetOrthoSize cannot reach it; Update is gated by
        // isInitialized.
        touchHistory = new List<TouchData>();

        // Bounds use matrixWorldWidth as UpdateCamera last set it, together with the new field of
        // view.
        OrthographicBounds();
    }

    /// <summary>
    /// Animated zooms take priority and block all touch handling. A pinch or a completed double tap
    /// returns early, so panning never runs in the same frame.
    /// </summary>
    void Update() {
        if (isInitialized) {
            if (isZoomingIn) {
                ZoomIn();
            } else if (isZoomingOut) {
                ZoomOut();
            } else if (CheckForMultitouchInput()) {
                return;
            } else if (CheckForDoubleTap()) {
                return;
            } else
                CheckForPan();
        }
    }

    /// <summary>
    /// Measures the visible area on the z = 0 plane from the vertical FOV and the camera distance,
    /// then subtracts it from the padded board width. Example: board width 16 with a 10 × 10 view
    /// gives a box of size 6, so the center may move ±3 around the origin. Sizes under 0.1 are set
    /// to 0.001, which pins the view to the center when it already covers the board.
    /// </summary>
    void OrthographicBounds() {
        float screenAspect = boardCam.aspect;
        float cameraZ = -boardCam.transform.localPosition.z;
        float halfFOV = boardCam.fieldOfView / 2;
        float heightAtZ = 2.0f * Mathf.Tan(halfFOV * Mathf.PI / 180.0f) * cameraZ;
        float widthAtZ = screenAspect * heightAtZ;
        Vector3 cameraBoundBox = new Vector3(matrixWorldWidth - widthAtZ, matrixWorldWidth - heightAtZ, 0.0f);
        if (cameraBoundBox.x < 0.1) cameraBoundBox.x = 0.001f;
        if (cameraBoundBox.y < 0.1) cameraBoundBox.y = 0.001f;
        bounds = new Bounds(startPosition, cameraBoundBox);
        ClampToBounds();
    }

    float zoomStartTime;
    Vector3 zoomStartPosition;
    float zoomStartZoom;
    float zoomEndZoom;
    float zoomDuration;

    /// <summary>
    /// Negative arguments mean defaults. The end zoom is maximumZoom or minimumZoom depending on
    /// isZoomingIn, so that flag must be set before calling, and the duration is zoomTime.
    /// </summary>
    void StartZoom(float finalZoom = -1, float duration = -1) {
        zoomStartTime = Time.time;
        zoomStartPosition = boardCam.transform.localPosition;
        zoomStartZoom = currentZoom;
        if (finalZoom < 0)
            zoomEndZoom = isZoomingIn ?
                maximumZoom : minimumZoom;
        else
            zoomEndZoom = finalZoom;
        if (duration < 0)
            zoomDuration = zoomTime;
        else
            zoomDuration = duration;
    }

    void ZoomOut() {
        if (isZoomingOut) {
            // Lerp clamps t to [0, 1], so frames after the end hold the target. SetCurrentZoom
            // then overwrites z from the zoom level, which means the target position only steers x
            // and y.
            float deltaTime = Time.time - zoomStartTime;
            float t = deltaTime / zoomDuration;
            boardCam.transform.localPosition =
                Vector3.Lerp(
                    zoomStartPosition,
                    zoomTargetPosition,
                    t
                );
            SetCurrentZoom(
                Mathf.Lerp(
                    zoomStartZoom,
                    zoomEndZoom,
                    t
                )
            );
            // Sets the exact end zoom once time is up, because the interpolated value may stop
            // short.
            if (t >= 1) {
                this.isZoomingOut = false;
                SetCurrentZoom(zoomEndZoom);
            }
            OrthographicBounds();
        }
    }

    /// <summary>
    /// Same timing and interpolation as ZoomOut, driven by the isZoomingIn flag.
    /// </summary>
    void ZoomIn() {
        if (isZoomingIn) {
            float deltaTime = Time.time - zoomStartTime;
            float t = deltaTime / zoomDuration;
            boardCam.transform.localPosition =
                Vector3.Lerp(
                    zoomStartPosition,
                    zoomTargetPosition,
                    t
                );
            SetCurrentZoom(
                Mathf.Lerp(
                    zoomStartZoom,
                    zoomEndZoom,
                    t
                )
            );
            if (t >= 1) {
                this.isZoomingIn = false;
                SetCurrentZoom(zoomEndZoom);
            }
            OrthographicBounds();
        }
    }

    /// <summary>
    /// The placement sound always plays. Zooming in toward the drop point starts only if the camera
    /// is not already zooming in or fully zoomed in, and it cancels any zoom-out.
    /// </summary>
    public void LetterDroppedOnBoard(Vector3 _position) {
        SoundManager.PlaySoundForTrigger(SoundEffectTrigger.LetterPlacedOnBoard);

        if (!isZoomingIn && !IsFullyZoomedIn()) {
            zoomTargetPosition = new Vector3(_position.x, _position.y, -zoomInCameraZ);
            this.isZoomingIn = true;
            SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ZoomIn);
            isZoomingOut = false;
            // isZoomingIn was set first, so the default end zoom resolves to maximumZoom.
            StartZoom(-1, -1);
        }
    }

    private Vector3 getWorldPoint(Vector2 screenPoint) {
        Vector3 screenPoint3D;
        screenPoint3D = new Vector3();
        screenPoint3D.x = screenPoint.x;
        screenPoint3D.y = screenPoint.y;
        // Uses the camera's distance from its local origin as depth, so the result lies on the
        // board plane.
        screenPoint3D.z = -boardCam.transform.localPosition.z;
        return boardCam.ScreenToWorldPoint(screenPoint3D);
    }

    /// <summary>
    /// Returns true only while exactly two touches are down. When a pinch drops to one finger, pan
    /// data is re-seeded so the remaining finger keeps panning without a jump.
    /// </summary>
    bool CheckForMultitouchInput() {
        if (Input.touchCount != 2) {
            if (this.isMultitouch && Input.touchCount == 1) {
                InitializePanData();
            }
            this.isMultitouch = false;
            return false;
        }
        Touch t1 = Input.GetTouch(0);
        Touch t2 = Input.GetTouch(1);
        Vector3 pinchCenter = (t1.position + t2.position) / 2;
        // On the first pinch frame, records the world point under the pinch center as the anchor.
        if (!this.isMultitouch) {
            this.lastPinchScreenPos = pinchCenter;
            this.lastPinchWorldPos = getWorldPoint(lastPinchScreenPos);
        }
        this.isMultitouch = true;
        this.isPanning = false;
        // Cleared so samples taken during a pinch cannot produce a fling afterwards.
        touchHistory.Clear();
        // Calculate position after finger 0 and finger 1 were moved
        Vector2 t1ApproxPrevPos = t1.position - t1.deltaPosition;
        Vector2 t2ApproxPrevPos = t2.position - t2.deltaPosition;

        // Find the magnitude of the vector (the distance) between the touches in each frame.
        float prevTouchDeltaMag = (t1ApproxPrevPos - t2ApproxPrevPos).magnitude;
        float touchDeltaMag = (t1.position - t2.position).magnitude;

        Vector3 pinchScreenPos = pinchCenter;
        Vector3 worldPos = getWorldPoint(pinchScreenPos);

        // Moves the camera so the previously anchored world point stays under the moved pinch
        // center, letting two fingers pan the board.
        Vector3 diff = this.lastPinchWorldPos - worldPos;
        boardCam.transform.localPosition += diff;
        UpdateCamera();

        OrthographicBounds();

        this.lastPinchScreenPos = pinchCenter;
        this.lastPinchWorldPos = getWorldPoint(lastPinchScreenPos);


        // Negative when the fingers spread. Example: with pinchSensitivity 0.01, fingers moving 20
        // px apart raise currentZoom by 0.2.
        var diffMag = prevTouchDeltaMag - touchDeltaMag;

        SetCurrentZoom(currentZoom - (diffMag * this.pinchSensitivity));

        Vector3 newCenter = getWorldPoint(this.screenCenter);

        Vector3 screenLastPinchPos = getWorldPoint(this.lastPinchScreenPos);

        // Zooming changed the camera distance and FOV, so the camera is placed so the anchored
        // world point is again under the pinch center, using the world offset from the pinch point
        // to the screen center.
        Vector3 finalPos = this.lastPinchWorldPos + (newCenter - screenLastPinchPos);
        finalPos.z = boardCam.transform.localPosition.z;
        boardCam.transform.localPosition = finalPos;

        UpdateCamera();

        OrthographicBounds();

        return true;
    }

    /// <summary>
    /// Panning starts only if the touch lies inside the camera's viewport and not over UI; any
    /// leftover fling is stopped.
    /// </summary>
    void InitializePanData() {
        ResetInertia();
        this.isPanning = this.IsPointerInBoardCamView();
        if (this.isPanning) {
            this.lastPosition = GetTouchPosition();
        }
    }

    void CheckForPan() {
        if (lockCamera) {
            return;
        }
        // A new touch only seeds pan data; movement begins on later frames.
        if (IsButtonDown()) {
            InitializePanData();
            return;
        }

        bool dragged = false;

        if (isPanning && IsButtonHeld()) {
            Vector3 newPosition = GetTouchPosition();
            // World-space difference between the previous and current finger positions, so the
            // board follows the finger exactly.
            Vector3 velocity = getWorldPoint(lastPosition) - getWorldPoint(newPosition);
            boardCam.transform.localPosition += velocity;
            UpdateCamera();
            lastPosition = newPosition;
            AddToHistory(Time.time, newPosition);
            dragged = true;
        }

        if (isPanning && IsButtonUp()) {
            isPanning = false;
            Vector3 newPosition = GetTouchPosition();
            AddToHistory(Time.time, newPosition);
            // Needs at least two samples. Speed is the world distance from the oldest kept sample,
            // up to four samples back, to the release point, divided by the time between them.
            if (touchHistory.Count > 1) {
                TouchData first = touchHistory.First();
                Vector3 firstPos = getWorldPoint(first.touchPosition);
                Vector3 secondPos = getWorldPoint(newPosition);
                Vector3 movement = secondPos - firstPos;
                float speed = movement.magnitude / (Time.time - first.timestamp);

                underInertia = true;
                // Points opposite the finger's world movement, matching how dragging moves the
                // camera. Normalizing leaves speed alone to set the magnitude.
                momentum =
                    ((firstPos - secondPos) / (float)(touchHistory.Count - 1)).normalized * speed;
            }
            touchHistory.Clear();
            if (!underInertia) ResetInertia();
        }

        if (underInertia) {
            Vector2 velocity = momentum * Time.deltaTime;
            boardCam.transform.localPosition += new Vector3(velocity.x, velocity.y, 0);
            UpdateCamera();
            // Decays to a quarter per second, independent of frame rate. Example: 8 units/s falls
            // to 2 after one second and 0.5 after two, when it stops.
            momentum = momentum * Mathf.Pow(0.25f, Time.deltaTime);
            if (momentum.magnitude < 0.5f) {
                ResetInertia();
            }
            dragged = true;
        }

        if (dragged) {
            OrthographicBounds();
        }
    }

    /// <summary>
    /// When fully zoomed out, the camera snaps to the board center at the zoomed-out distance and
    /// any fling is cancelled.
    /// </summary>
    void ClampToBounds() {
        // Clamp to bounds
        if (IsFullyZoomedOut()) {
            boardCam.transform.localPosition = new Vector3(0, 0, -zoomOutCameraZ);
            momentum = Vector2.zero;
            return;
        }
        Vector3 v3 = boardCam.transform.localPosition;
        // At an edge, the momentum component pushing further out is zeroed so inertia stops there
        // instead of pressing against the clamp.
        if (boardCam.transform.localPosition.x <= bounds.min.x && momentum.x < 0)
            momentum.x = 0;
        if (boardCam.transform.localPosition.x >= bounds.max.x && momentum.x > 0)
            momentum.x = 0;
        if (boardCam.transform.localPosition.y <= bounds.min.y && momentum.y < 0)
            momentum.y = 0;
        if (boardCam.transform.localPosition.y >= bounds.max.y && momentum.y > 0)
            momentum.y = 0;

        // Clamps x and y to the bounds with a tiny tolerance, and z between the zoomed-in and
        // zoomed-out distances.
        boardCam.transform.localPosition = new Vector3(
            Mathf.Clamp(boardCam.transform.localPosition.x, bounds.min.x - 0.0001f, bounds.max.x + 0.0001f),
            Mathf.Clamp(boardCam.transform.localPosition.y, bounds.min.y - 0.0001f, bounds.max.y + 0.0001f),
            -Mathf.Clamp(-boardCam.transform.localPosition.z, zoomInCameraZ, zoomOutCameraZ)
        );

        Vector3 v = boardCam.transform.localPosition;
    }

    float firstTapTime;

    /// <summary>
    /// firstTapTime of 0 means no first tap is pending. A pending tap expires after
    /// doubleTapThreshold. Touches on unlocked letter tiles are ignored, and a tap during inertia
    /// starts a new first tap instead of completing a double tap.
    /// </summary>
    private bool CheckForDoubleTap() {
        if (minimumZoom == maximumZoom) return false;
        if (!IsPointerInBoardCamView())
            return false;
        if (Time.time > firstTapTime + doubleTapThreshold)
            firstTapTime = 0;
        if (IsButtonDown() && !IsOverPlaceableTile()) {
            // The first tap returns false, so CheckForPan still runs and seeds pan data for that
            // touch.
            if (this.firstTapTime < 0.01f || underInertia) {
                this.firstTapTime = Time.time;
            }
            else {
                firstTapTime = 0;

                // Below halfway, zooms in toward the tapped point; otherwise zooms out to the
                // board center. Example: a zoom range of 1 to 1.88 has its halfway at 0.44 above
                // the minimum, so currentZoom 1.2 (0.2 above) zooms in.
                if (currentZoom - minimumZoom < (maximumZoom - minimumZoom) / 2f) {
                    this.isZoomingOut = false;
                    this.isZoomingIn = true;
                    SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ZoomIn);
                    zoomTargetPosition = getWorldPoint(GetTouchPosition());
                    zoomTargetPosition.z = -zoomInCameraZ;
                } else {
                    this.isZoomingOut = true;
                    this.isZoomingIn = false;
                    SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ZoomOut);
                    zoomTargetPosition = this.startPosition;
                    zoomTargetPosition.z = -this.zoomOutCameraZ;
                }
                StartZoom();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Centers on the position and zooms fully in over the default time.
    /// </summary>
    public void ZoomCameraCenterOn(Vector3 position) {
        ZoomCameraCenterOn(position, maximumZoom, zoomTime);
    }

    public void ZoomCameraCenterOn(Vector3 position, float zoom, float duration) {
        // The requested zoom is clamped into range. A zoom equal to currentZoom is treated as a
        // zoom-out.
        zoom = Mathf.Clamp(zoom, minimumZoom, maximumZoom);
        var zoomT = Mathf.InverseLerp(minimumZoom, maximumZoom, zoom);
        zoomTargetPosition = new Vector3(
            position.x,
            position.y,
            -Mathf.Lerp(zoomInCameraZ, zoomOutCameraZ, zoomT)
        );
        var zoomIn = zoom > currentZoom;
        isZoomingIn = zoomIn;
        isZoomingOut = !zoomIn;
        StartZoom(zoom, duration);
    }

    /// <summary>
    /// These button helpers look only at the first touch.
    /// </summary>
    bool IsButtonDown() {
        if (Input.touchCount < 1)
            return false;
        return Input.touches[0].phase == TouchPhase.Began;
    }

    bool IsButtonHeld() {
        if (Input.touchCount < 1)
            return false;
        return Input.touches[0].phase == TouchPhase.Moved;
    }

    bool IsButtonUp() {
        if (Input.touchCount < 1)
            return false;
        return Input.touches[0].phase == TouchPhase.Ended
        || Input.touches[0].phase == TouchPhase.Canceled;
    }

    /// <summary>
    /// The position is in screen pixels; 0 to 1 inclusive in viewport space means inside this
    /// camera's rect.
    /// </summary>
    public bool IsPointInBoardCamView(Vector3 position) {
        Vector3 viewPoint = boardCam.ScreenToViewportPoint(position);
        if (viewPoint.x >= 0 && viewPoint.x <= 1) {
            if (viewPoint.y >= 0 && viewPoint.y <= 1) {
                return true;
            }
        }
        return false;
    }

    public bool IsPointerInBoardCamView() {
        if (Input.touchCount < 1)
            return false;
        Vector3 position = GetTouchPosition();
        return !IsPointerOverUI(position) && IsPointInBoardCamView(position);
    }

    Vector3 GetTouchPosition() {
        if (Input.touchCount < 1)
            return Vector3.zero;
        return Input.GetTouch(0).position;
    }

    /// <summary>
    /// Any hit from the current EventSystem raycasters counts as over UI.
    /// </summary>
    bool IsPointerOverUI(Vector3 position) {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = position;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        return results.Count > 0;
    }

    /// <summary>
    /// True when a ray from the board camera hits any LetterTile that is not locked; a locked tile
    /// still allows double taps.
    /// </summary>
    bool IsOverPlaceableTile() {
        if (Input.touchCount < 1)
            return false;
        Vector3 position = GetTouchPosition();
        // The ray comes from the camera reached through BoardMechanic.Instance rather than
        // directly from boardCam.
        Ray ray = BoardMechanic.Instance.boardVisualCreation.BoardCamera.boardCam.ScreenPointToRay(position);
        RaycastHit[] hits = Physics.RaycastAll(ray);
        foreach (RaycastHit hit in hits) {
            LetterTile tile = hit.collider.gameObject.GetComponent<LetterTile>();
            if (tile != null && !tile.Locked) return true;
        }
        return false;
    }

    void SetCurrentZoom(float zoom) {
        currentZoom = Mathf.Clamp(zoom, minimumZoom, maximumZoom);
        // The orthographic size shrinks in proportion to the zoom, so a zoom of 2 halves it.
        boardCam.orthographicSize = baseOrthoSize / currentZoom;
        UpdateCamera();
    }

    void UpdateCamera() {
        // When minimumZoom equals maximumZoom, InverseLerp returns 0, keeping the camera at the
        // zoomed-out framing.
        var t = Mathf.InverseLerp(minimumZoom, maximumZoom, currentZoom);
        var v3 = boardCam.transform.localPosition;
        v3.z = -UIUtils.Logerp(zoomOutCameraZ, zoomInCameraZ, t);
        // Padding blends from the zoomed-out value to the zoomed-in value as t goes from 0 to 1.
        matrixWorldWidth = matrixSize + 2 * Mathf.Lerp(paddingZoomOut, paddingZoomIn, t);
        boardCam.transform.localPosition = v3;
        var cameraFromPlaneDistance = -v3.z;
        // The visible width blends from the whole padded board to zoomInTilesToShow, then goes
        // through the same FOV formula as SetOrthoSize at the current distance.
        var width = Mathf.Lerp(matrixWorldWidth, zoomInTilesToShow, t);
        var W = Mathf.Max(width, width / boardCam.aspect);
        var w2 = W / 2;
        var theta2 = Mathf.Atan2(w2, cameraFromPlaneDistance);
        var newFOV = 2 * theta2 * (180f / Mathf.PI);
        boardCam.fieldOfView = newFOV;
    }

    public bool IsFullyZoomedIn() {
        // Approximate comparison because interpolated zoom values may not land exactly on the
        // limit.
        return Mathf.Approximately(this.currentZoom, this.maximumZoom);
    }

    public bool IsFullyZoomedOut() {
        return Mathf.Approximately(this.currentZoom, this.minimumZoom);
    }

    public bool IsPartiallyZoomed() {
        return !this.IsFullyZoomedIn() && !this.IsFullyZoomedOut();
    }

    public float GetZoomTime() {
        return this.zoomTime;
    }
}
