/*
 * Shows a reward icon that pops out with a fake 3D bounce, lingers, then flies to a destination
 * before being destroyed. Init must be called first: it reads the layer's world corners, prepares
 * the visuals and starts the Animate coroutine. Animate drives the whole lifetime and finally
 * reports back through the layer's OnDooberReceived. A tap or ForceCollect sets a shared flag that
 * cuts the bounce and linger phases short but never the final flight. Hidden items skip every
 * visual phase and only wait out the linger time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Doober : MonoBehaviour, IPointerDownHandler
{
    public Image DooberImage;
    public Text QuantityText;

    public Item item;

    public int quantity { get; private set; }

    private bool wasTouched;

    private DooberLayer layer;

    private Vector3 fakePosition;
    private Vector3 momentum;
    private float delay;
    private float fakeScale;
    private Vector3[] corners;

    private bool hidden;

    public Vector3 spawnPosition;
    public Vector3 restPosition;

    public void Init(DooberLayer _layer, Item _item, int _quantity, float _delay)
    {
        layer = _layer;
        item = _item;
        quantity = _quantity;
        // Hidden doobers keep their image and text disabled, ignore taps and skip straight to the
        // linger wait.
        hidden = _item.HideDoober;

        corners = new Vector3[4];
        layer.GetComponent<RectTransform>().GetWorldCorners(corners);

        if (!hidden)
        {
            DooberImage.sprite = item.Icon;
            DooberImage.color = new Color(1, 1, 1, 0);
            QuantityText.gameObject.SetActive(false);
            QuantityText.text = "x" + quantity;

            fakePosition = new Vector3(0, 0, 100);
            // The angle lies between -π and 0, so the initial sideways push always has zero or
            // negative y, while z starts rising at 5.
            float angle = Random.Range(-Mathf.PI, 0);
            momentum = new Vector3(50 * Mathf.Cos(angle), 50 * Mathf.Sin(angle), 5);

            // Scales the fake offsets to the layer width, e.g. a 1000-unit-wide layer with a
            // random factor of 0.75 gives 1000 / 500 × 0.75 = 1.5.
            fakeScale = Random.Range(0.5f, 1) * (corners[2].x - corners[0].x) / 500f;
        }
        else
        {
            DooberImage.enabled = false;
            QuantityText.enabled = false;
        }

        wasTouched = false;

        delay = _delay;
        UIUtils.StartCoroutineHF(this, Animate());
    }

    /// <summary>
    /// Caps each step at 0.1 s so a long frame hitch cannot fling the doober far in a single jump.
    /// </summary>
    private float deltaTime()
    {
        float delta = Time.deltaTime;
        if (delta > 0.1f) delta = 0.1f;

        return delta;
    }

    private IEnumerator Animate()
    {
        yield return new WaitForSeconds(delay);

        float t = 0;
        float duration = 0.5f;
        
        Vector3 start = new Vector3();
        Vector3 dest = new Vector3();

        if (!hidden)
        {
            DooberImage.color = new Color(1, 1, 1, 1);
            QuantityText.gameObject.SetActive(quantity > 1);

            // Bounces until tapped, or until sideways speed has dropped to 20 or less and the fake
            // height is no longer above zero.
            while (!wasTouched && (momentum.x * momentum.x + momentum.y * momentum.y > 20f * 20f ||
                                   fakePosition.z > 0))
            {
                t += deltaTime();

                // Exponential drag: each frame scales x and y by 0.8 raised to three times the
                // capped delta.
                momentum.x *= Mathf.Pow(0.8f, deltaTime() * 3);
                momentum.y *= Mathf.Pow(0.8f, deltaTime() * 3);
                momentum.z -= 100 * deltaTime() * 3;

                fakePosition += momentum * deltaTime() * 3;

                // On reaching the ground, z velocity is flipped and sideways speed loses a further
                // 20 percent.
                if (fakePosition.z < 0)
                {
                    momentum.z = -momentum.z;
                    momentum.x *= 0.8f;
                    momentum.y *= 0.8f;
                }

                // The base point glides from spawn to rest over the first 0.5 s, and the fake
                // offsets are added on top, with height showing as an upward shift.
                Vector3 newPosition = Vector3.Lerp(spawnPosition, restPosition, Mathf.Clamp(t / duration, 0, 1));

                newPosition.x += fakePosition.x * fakeScale;
                newPosition.y += (fakePosition.y + (fakePosition.z - 10)) * fakeScale;

                // Keeps the icon at least 50 units inside the layer's bottom-left and top-right
                // corners.
                newPosition.x = Mathf.Clamp(newPosition.x, corners[0].x + 50, corners[2].x - 50);
                newPosition.y = Mathf.Clamp(newPosition.y, corners[0].y + 50, corners[2].y - 50);

                transform.position = newPosition;
                yield return new WaitForEndOfFrame();
            }

            start = transform.position;

            MenuPage activePage = UIManager.Instance.GetActivePage();
            // Falls back to the middle of the layer's top edge when the receiver has no override
            // for this item.
            dest = (corners[1] + corners[2]) / 2;

            GameObject destObject = UIManager.Instance.GetDooberDestinationForItem(item);
            if (destObject != null)
            {
                dest = destObject.transform.position;
            }
        }

        duration = item.DooberLingerDuration;
        t = 0;

        while (!wasTouched && t < duration)
        {
            t += deltaTime();
            yield return new WaitForEndOfFrame();
        }

        if (!hidden)
        {
            duration = 0.4f;
            t = 0;

            while (t < duration)
            {
                t += deltaTime();
                // SmoothStep eases the flight in and out over 0.4 s, and taps do not shorten it.
                transform.position = Vector3.Lerp(start, dest, Mathf.SmoothStep(0, 1, t / duration));
                yield return new WaitForEndOfFrame();
            }
        }

        // Unity defers the actual destruction until later in the frame, so the layer still gets a
        // live reference here.
        Destroy(gameObject);
        layer.OnDooberReceived(this);
    }

    public void ForceCollect()
    {
        wasTouched = true;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!hidden)
        {
            wasTouched = true;
        }
    }
}
