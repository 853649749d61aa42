/*
 * Fills a champion selection popup from a Champ and Skin, with up to three power slots and a
 * detail panel for one power at a time. ShowDialog, CloseDetailDialog and OnCancel share
 * dialogNumber, which holds the index of the open power or -1. OnCancel closes the detail panel
 * first, and closes the whole popup only when no panel was open.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChampSelectPopup : MonoBehaviour
{ 
  [SerializeField] private GameObject background;
  [SerializeField] private Text ChampName;
  [SerializeField] private ChampSprite ChampImage;
  [SerializeField] private Button selectBtn;

  [SerializeField] private GameObject Power1;
  [SerializeField] private GameObject Power2;
  [SerializeField] private GameObject Power3;

  [SerializeField] private Image Power1Image;
  [SerializeField] private Text Power1Text;
  [SerializeField] private Image Power2Image;
  [SerializeField] private Text Power2Text;
  [SerializeField] private Image Power3Image;
  [SerializeField] private Text Power3Text;

  [SerializeField] private GameObject detailDialog;
  
  [SerializeField] private Text detailPowerName;
  [SerializeField] private Text detailPowerDescription;
  [SerializeField] private Image detailPowerImage;

  /// <summary>
  /// Index of the power whose detail panel is open, or -1 when none is. CloseDialog relies on the
  /// negative value to report that nothing was closed.
  /// </summary>
  private int dialogNumber = -1;
  private Champ champ;
  private UIChamp uiChamp;

  /// <summary>
  /// Each slot is switched on only when GetPower returns a power at that index. For example, a
  /// champion with two powers shows slots 1 and 2 and hides slot 3.
  /// </summary>
  public void Open(Champ _champ, Skin _skin)
  {
    champ = _champ;

    ChampName.text = champ.champName;
    ChampImage.SetSkin(_skin);

    ChampPower power = champ.GetPower(0);
    Power1.SetActive(power != null);
    if (power != null)
    {
      Power1Image.sprite = power.PowerIcon;
      Power1Text.text = power.powerName.ToUpper();
    }

    power = champ.GetPower(1);
    Power2.SetActive(power != null)  ;
    if (power != null)
    {
      Power2Image.sprite = power.PowerIcon;
      Power2Text.text = power.powerName.ToUpper();
    }

    power = champ.GetPower(2);
    Power3.SetActive(power != null);
    if (power != null)
    {
      Power3Image.sprite = power.PowerIcon;
      Power3Text.text = power.powerName.ToUpper();
    }

    background.SetActive(true);
  }

  public void OnCancel()
  {
    if (CloseDialog())
    {
      return;
    }
    
    if (uiChamp != null)
    {
      uiChamp.DeselectChamp();
    }
    
    UIManager.Instance.Close(this);
  }

  public void CloseDetailDialog()
  {
    CloseDialog();
  }
  
  /// <summary>
  /// Hides the panel and resets all three slot scales even when nothing was open. It returns true
  /// only if a panel had been open, and clears dialogNumber in that case.
  /// </summary>
  private bool CloseDialog()
  {
    detailDialog.SetActive(false);

    Power1.gameObject.transform.localScale = Vector3.one;
    Power2.gameObject.transform.localScale = Vector3.one;
    Power3.gameObject.transform.localScale = Vector3.one;

    if (dialogNumber < 0)
    {
      return false;
    }
    else
    {
      dialogNumber = -1;
      return true;
    }
  }

  /// <summary>
  /// Tapping the slot whose panel is already open closes it, acting as a toggle. Otherwise only the
  /// tapped slot is enlarged, e.g. powerNumber 1 scales Power2 to 1.2 and the other two to 1.
  /// </summary>
  public void ShowDialog(int powerNumber)
  {
    if (dialogNumber == powerNumber)
    {
      CloseDialog();
      return;
    }
    
    Power1.gameObject.transform.localScale = powerNumber == 0 ? new Vector3(1.2f,1.2f,1f) : Vector3.one;
    Power2.gameObject.transform.localScale = powerNumber == 1 ? new Vector3(1.2f,1.2f,1f) : Vector3.one;
    Power3.gameObject.transform.localScale = powerNumber == 2 ? new Vector3(1.2f,1.2f,1f) : Vector3.one;

    ChampPower power = champ.GetPower(powerNumber);

    detailPowerName.text = power.powerName.ToUpper();
    
    detailDialog.SetActive(true);
    dialogNumber = powerNumber;
    detailPowerDescription.text = power.Description;

    if (detailPowerImage != null)
    {
      detailPowerImage.sprite = power.PowerIcon;
    }
  }
}
