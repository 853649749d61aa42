/*
 * Drives one letter tile in the player's rack. Pressing it lifts it in front of the other tiles,
 * and while it is selected Update moves it under the single active touch each frame. Releasing it,
 * through pointer-up or through the touch ending, puts it back down and raises the dropped event.
 * The pointer handlers and Update share isSelected and onPointerDownCalled. Overlays are kept by
 * type so they can be removed one at a time or all together. BounceToNewRackPosition moves the
 * tile along an arc and tracks at most one movement coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UIRackTile : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private GameObject tileOverlayPrefab;
    [SerializeField] private TextMeshPro letter;
    [SerializeField] private TextMeshPro score;

    [SerializeField] private Vector3 pressedScale;
    [SerializeField] private Vector3 unpressedScale;

    [SerializeField] private Color defaultTextColor;
    [SerializeField] private Color highlightColor;

    [SerializeField] public GameObject tileObject;
    [SerializeField] public Animator animator;

    public int rackIndex;
    private bool isSelected;
    private bool onPointerDownCalled = false;
    public bool forceRackReturn = false;

    /// <summary>
    /// Holds one overlay object per overlay type. AddOverlay stores under the type, and the Remove
    /// methods destroy what is stored here.
    /// </summary>
    private Dictionary<BoardVisualCreation.TileOverlay, GameObject> tileOverlays = new Dictionary<BoardVisualCreation.TileOverlay, GameObject>();

    /// <summary>
    /// The running bounce coroutine, kept so a new bounce can stop it. RackBounce sets it back to
    /// null when it finishes.
    /// </summary>
    private IEnumerator movementAnimation;

    /// <summary>
    /// Activated in SelectLetter and deactivated in UnselectLetter, so the two calls are meant to
    /// come in pairs.
    /// </summary>
    private FrameRateRequest frq = new FrameRateRequest(60);

    /// <summary>
    /// Write-only blend factor: 0 gives defaultTextColor, 1 gives highlightColor and 0.5 the
    /// midpoint. The letter and the score always share the color.
    /// </summary>
    public float Highlight
    {
        set
        {
            Color color = Color.Lerp(defaultTextColor, highlightColor, value);
            letter.color = color;
            score.color = color;
        }
    }

    public GameObject GetLetter()
    {
        return letter.gameObject;
    }

    public GameObject GetScore()
    {
        return score.gameObject;
    }

    public Vector3 GetPressedScale()
    {
        return pressedScale;
    }

    public Vector3 GetUnpressedScale()
    {
        return unpressedScale;
    }

    public string Letter
    {
        get => letterStr;
        set
        {
            // The raw string is kept as given and only the displayed text is upper-cased, so
            // Letter returns the original casing.
            letterStr = value;
            letter.text = value.ToUpper();
        }
    }
    string letterStr;

    public int Score
    {
        set
        {
            // A score of zero shows as blank text rather than "0".
            score.text = (value == 0) ? string.Empty : value.ToString();
        }
    }

    public void ForceScoreUpdateOnCurrentGame()
    {
        UpdateScore(GameManager.Instance.userData.currentPlayingGame);
    }

    public void UpdateScore(Game game)
    {
        // Looks the points up in the local player's rack by rackIndex, so rackIndex must be set
        // first.
        Score = game.LocalPlayer.Rack.GetPointsForRackIndex(rackIndex);
    }

    public void SelectLetter()
    {
        frq.Activate();

        isSelected = true;
        // A z of -100 plus moving to last sibling bring the tile in front of its siblings while it
        // is held. UnselectLetter puts z back to 0 but leaves the sibling order as it is.
        transform.localScale = pressedScale;
        Vector3 position = transform.localPosition;
        transform.localPosition = new Vector3(position.x, position.y, -100f);
        transform.SetAsLastSibling();
    }

    public void UnselectLetter()
    {
        frq.Deactivate();

        // Scale and z are restored before the dropped event is raised, so listeners see the tile
        // at its resting scale.
        isSelected = false;
        onPointerDownCalled = false;
        transform.localScale = unpressedScale;
        Vector3 position = transform.localPosition;
        transform.localPosition = new Vector3(position.x, position.y, 0f);
        GameManager.Instance.eventManager.OnRackTileDropped.Invoke(this);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Presses are ignored while the in-game page shows its emote scrim, or while the board
        // rack is already dragging a tile, so only one tile is dragged at a time.
        bool isScrim = false;

        UIManager.Instance.DoIfActive((InGamePage page) =>
        {
            isScrim = page.IsEmoteScrim;
        });

        if (isScrim)
        {
            return;
        }

        if (BoardMechanic.Instance.boardVisualCreation.BoardRack.IsDraggingTile())
        {
            return;
        }

        SelectLetter();
        onPointerDownCalled = true;
        GameManager.Instance.eventManager.OnRackTilePressed.Invoke(this);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Update may already have unselected the tile when the touch ended, and this check keeps
        // the dropped event from being raised twice.
        if (!isSelected)
        {
            return;
        }

        UnselectLetter();
    }

    void Update()
    {
        if (isSelected)
        {
            // Only exactly one touch moves the tile. With zero or several touches it stays put,
            // and its z is always kept.
            if (Input.touchCount == 1)
            {
                Vector2 pos = Input.touches[0].position;
                transform.position = new Vector3(pos.x, pos.y, transform.position.z);

                if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
                {
                    UnselectLetter();
                }
            }

            // Checked again because the touch-end branch above may have just unselected the tile.
            if (isSelected)
            {
                // While the tile is held and the in-game page is active, the rack is given the
                // tile's position every frame.
                UIManager.Instance.DoIfActive((InGamePage page) =>
                {
                    BoardMechanic.Instance.boardVisualCreation.BoardRack.CheckPositionForAnimation(transform.position);
                });
            }
        }
    }

    public void SetPlayerNumber(int playerNumber)
    {
        // Item1 becomes the first material's main color and Item2 its "_Color2" shader property.
        System.Tuple<Color, Color> colors = GameManager.Instance.userData.currentPlayingGame.getPlayerNumber(playerNumber).TileVisuals.TileColors;
        tileObject.GetComponent<MeshRenderer>().materials[0].color = colors.Item1;
        tileObject.GetComponent<MeshRenderer>().materials[0].SetColor("_Color2", colors.Item2);
    }

    /// <summary>
    /// Override the colors entirely.
    /// </summary>
    public void OverrideColors(Color color1, Color color2)
    {
        tileObject.GetComponent<MeshRenderer>().materials[0].color = color1;
        tileObject.GetComponent<MeshRenderer>().materials[0].SetColor("_Color2", color2);
    }

    /// <summary>
    /// Add the overlay gameobject as a child of this tile.
    /// </summary>
    public void AddOverlay(BoardVisualCreation.TileOverlay overlayType, Vector3 localOffset, Vector3 scale)
    {
        // Retrieve the texture, and create the object as a child of this object.
        Texture2D texture = BoardMechanic.Instance.boardVisualCreation.GetTileOverlayTexture(overlayType);
        GameObject overlay = Object.Instantiate(tileOverlayPrefab);
        // Parenting with worldPositionStays false keeps the prefab's local transform, and
        // localOffset is then added on top of it.
        overlay.transform.SetParent(this.transform, false);
        overlay.transform.localPosition = overlay.transform.localPosition + localOffset;
        overlay.transform.localScale = scale;
        overlay.GetComponent<MeshRenderer>().material.mainTexture = texture;

        // Stored under its type so RemoveOverlay and RemoveAllOverlays can find it later.
        tileOverlays[overlayType] = overlay;
    }

    public void RemoveOverlay(BoardVisualCreation.TileOverlay overlayType)
    {
        // Removing a type that has no overlay does nothing.
        if (!tileOverlays.ContainsKey(overlayType))
        {
            return;
        }

        GameObject overlay = tileOverlays[overlayType];
        tileOverlays.Remove(overlayType);
        Destroy(overlay);
    }

    public void RemoveAllOverlays()
    {
        foreach (var overlay in tileOverlays)
        {
            Destroy(overlay.Value);
        }

        // Cleared after the loop because a dictionary cannot be modified while it is being
        // enumerated.
        tileOverlays.Clear();
    }


    public void BounceToNewRackPosition(Vector3 finalPosition, float delay, float duration, float zOffset = 0)
    {
        // Stops any bounce already running so two coroutines never write the position at the same
        // time.
        if (movementAnimation != null)
        {
            StopCoroutine(movementAnimation);
        }

        movementAnimation = RackBounce(finalPosition, delay, duration, zOffset);
        UIUtils.StartCoroutineHF(this, movementAnimation);
    }

    IEnumerator RackBounce(Vector3 finalPos, float delay, float duration, float zOffset)
    {
        // The start is read before the delay, so any movement during the delay is not taken into
        // account.
        Vector3 startPosition = transform.position;

        yield return new WaitForSeconds(delay);
        float t = 0;
        // One frame's delta is added before the loop, so the first drawn frame is already slightly
        // past the start.
        t += UIUtils.DeltaTime();

        while (t < duration)
        {
            float normT = t / duration;
            // Only x is interpolated from the start. Y and z are based on finalPos from the very
            // first frame.
            Vector3 newPosition = new Vector3(Mathf.Lerp(startPosition.x, finalPos.x, normT), finalPos.y, finalPos.z);
            // Parabola 4n(1-n) scaled by 100: 0 at both ends, 75 at n = 0.25 and 100 at the
            // midpoint.
            newPosition.y += (1 - (2 * normT - 1) * (2 * normT - 1)) * 100; // Bounce
            // Z is pulled back by at most a quarter of zOffset, reached at the midpoint (25 for a
            // zOffset of 100), and returns to finalPos.z at the end.
            newPosition.z -= normT * (1 - normT) * zOffset;

            transform.position = newPosition;

            yield return null;

            t += UIUtils.DeltaTime();
        }

        // Snaps exactly to finalPos, since the loop exits before t reaches duration.
        transform.position = finalPos;
        movementAnimation = null;
    }
}
