/*
 * Displays one lobby banner's sprite on a button and passes that banner to an owner-assigned tap
 * callback.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System;
using UnityEngine.UI;

public class LobbyBannerCell : MonoBehaviour {

  [SerializeField]
  private Button button;

  private BannerElement banner;

  public Action<BannerElement> tapAction;

  public void Init(BannerElement element) {
    banner = element;
    button.image.sprite = element.BannerSprite;

    // Static banners still show their sprite, but their button is disabled.
    if (element.type == BannerType.Static) {
      button.interactable = false;
    }

  }

  public void OnTap() {
    // Taps before a callback is assigned do nothing.
    if (tapAction != null) {
      tapAction(banner);
    }
  }

}
