/*
 * Shows a champion skin either as a flat sprite on this object's Image or through a 3D renderer
 * claimed from ChampCameras and drawn on a child Image. SetSkin picks the mode: skins with 3D data
 * use the renderer unless force2D is set, and the 2D Image then shows an invisible sprite. The
 * child Image is created on first 3D use and becomes the Button's target graphic, so taps still
 * highlight it. The animation methods only set Animator parameters and do nothing while no
 * renderer is held.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChampSprite : MonoBehaviour
{
  private static int NUMBER_OF_IDLES = 2;
  private static int NUMBER_OF_DANCES = 2;
  
  private Skin skin;

  private Image image3D;
  private bool isLeft;
  private bool force2D = false;
  private int idleNumber = 0;
  private ChampRendererInfo rendererInfo = null;
  private Button button = null;

  public ChampCameras.Size desiredSize;

  /// <summary>
  /// Returns whichever Image currently shows the champion, so RectTransform reports the child
  /// image's rect in 3D mode.
  /// </summary>
  public Image Image
  {
    get
    {
      if (!HasChampRenderer())
      {
        return GetComponent<Image>();
      }
      else
      {
        return image3D;
      }
    }
  }

  public Image Get2DImage()
  {
    return GetComponent<Image>();
  }

  public Image Get3DImage()
  {
    return image3D;
  }

  public Animator GetAnimator()
  {
    if (rendererInfo != null)
    {
      return rendererInfo.Animator;
    }
    
    return null;
  }

  /// <summary>
  /// Reapplies the current skin so the new mode takes effect immediately.
  /// </summary>
  public void SetForce2D(bool force)
  {
    force2D = force;
    ResetSkin();
  }

  /// <summary>
  /// Sizes the child image from this object's rect. A 100-high frame gives a 120-high, about
  /// 166.7-wide image, raised by (120 - 100) / 2 = 10 so that its bottom edge stays level with the
  /// frame's.
  /// </summary>
  private void Init3DSprite()
  {
    // base the scale on the frame we are using
    Rect originalRect = Get2DImage().rectTransform.rect;

    // make the height match our original resolution steps
    float height = originalRect.height * 1.2f;
    // force the same width/height ratio as the render textures
    float width = height * 1.3888888f;

    GameObject imageGo = new GameObject();
    image3D = imageGo.AddComponent<Image>();
    image3D.rectTransform.sizeDelta = new Vector2(width, height);
    // Raycasts stay on the original Image, so taps keep landing on this object.
    image3D.raycastTarget = false;
    image3D.sprite = null;

    // Put the image 3D as a child at the same depth as the original image (on this component)
    imageGo.transform.SetParent(transform, false);

    // adjust for the difference in heights
    float offset = (height - originalRect.height) / 2.0f;
    Vector3 p = imageGo.transform.localPosition;
    imageGo.transform.localPosition = new Vector3(0, p.y + offset, 0);

    button = GetComponent<Button>();
  }

  /// <summary>
  /// The skin field is cleared first because SetSkin returns early when it is given the skin it
  /// already holds.
  /// </summary>
  private void ResetSkin()
  {
    if (skin == null)
    {
      return;
    }
    
    Skin s = skin;
    skin = null;
    SetSkin(s);
  }

  /// <summary>
  /// Calls ChampCameras only when a renderer is held, then clears the reference in either case.
  /// </summary>
  private void ReleaseChampRenderer()
  {
    if (rendererInfo != null)
    {
      ChampCameras.Instance.ReleaseChampRenderer(this);
    }

    rendererInfo = null;
  }

  private void ClaimChampRenderer()
  {
    if (rendererInfo == null)
    {
      rendererInfo = ChampCameras.Instance.ClaimChampRenderer(this, skin);
    }
  }

  private bool HasChampRenderer()
  {
    return rendererInfo != null;
  }

  /// <summary>
  /// The old renderer is always released before any new claim. A null skin hides the child and
  /// shows the invisible sprite. If no renderer is obtained, the skin's 2D image is used instead.
  /// </summary>
  public void SetSkin(Skin _skin)
  {
    if (skin == _skin)
    {
      return;
    }

    ReleaseChampRenderer();

    skin = _skin;

    if (skin == null)
    {
      if (image3D != null)
      {
        image3D.enabled = false;
      }
      
      Get2DImage().sprite = AssetManager.Instance.GetInvisblePng();
      return;
    }

    if (skin.Has3D && !force2D)
    {
      ClaimChampRenderer();
    }

    // enable the appropriate sprite
    if (HasChampRenderer())
    {
      if (image3D == null)
      {
        Init3DSprite();
      }

      Get2DImage().sprite = AssetManager.Instance.GetInvisblePng();
      image3D.enabled = true;
      image3D.material = rendererInfo.renderMaterial;

      // make sure the animation events are happening
      CharacterAnimationEvents animEvents = rendererInfo.Animator.gameObject.GetComponent<CharacterAnimationEvents>();
      // When the character's animation events opt in, power effects are mounted at this sprite's
      // transform.
      if (animEvents != null && animEvents.useChampSpriteAsPowerMount)
      {
        animEvents.powerMountPoint = this.transform;
      }

      if (button != null)
      {
        button.targetGraphic = image3D;
      }
    }
    else
    {
      Image image = Get2DImage();
      if (image3D != null)
      {
        image3D.enabled = false;
      }
      image.sprite = skin.Image;
      image.material = null;

      if (button != null)
      {
        button.targetGraphic = image;
      }
    }

    // Every newly applied skin starts on a random idle.
    SetIdle(-1);
  }

  public RectTransform RectTransform
  {
    get
    {
      return Image.rectTransform;
    }
  }

  /// <summary>
  /// -1 picks a random idle from 0 to NUMBER_OF_IDLES - 1, because integer Random.Range excludes
  /// its upper bound. Dance is cleared so that the idle can play.
  /// </summary>
  public void SetIdle(int idleNumber = -1)
  {
    if (idleNumber == -1)
    {
      idleNumber = UnityEngine.Random.Range(0, NUMBER_OF_IDLES);
    }

    if (rendererInfo != null)
    {
      rendererInfo.Animator.SetBool("Dance", false);
      rendererInfo.Animator.SetInteger("IdleNumber", idleNumber);
      rendererInfo.Animator.SetInteger("AnimType", 0);
    }
  }

  public void SetDefeat()
  {
    if (rendererInfo != null)
    {
      rendererInfo.Animator.SetBool("Dance", false);
      rendererInfo.Animator.SetInteger("AnimType", 1);
    }
  }

  /// <summary>
  /// -1 picks a random dance from 0 to NUMBER_OF_DANCES - 1, in the same way as SetIdle.
  /// </summary>
  public void SetDance(int danceNumber = -1)
  {
    if (danceNumber == -1)
    {
      danceNumber = UnityEngine.Random.Range(0, NUMBER_OF_DANCES);
    }

    if (rendererInfo != null)
    {
      rendererInfo.Animator.SetInteger("DanceNumber", danceNumber);
      rendererInfo.Animator.SetBool("Dance", true);
    }
  }

  public void Jump()
  {
    if (rendererInfo != null)
    {
      rendererInfo.Animator.SetTrigger("Jump");
    }
  }

  public void TriggerIdleVariation(int number)
  {
    if (rendererInfo != null)
    {
      rendererInfo.Animator.SetInteger("IdleVariationNumber", number);
      rendererInfo.Animator.SetTrigger("TriggerIdleVariation");
    }
  }

  public void PowerAnim()
  {
    if (rendererInfo != null)
    {
      rendererInfo.Animator.SetTrigger("PowerMove");
    }
  }
}
