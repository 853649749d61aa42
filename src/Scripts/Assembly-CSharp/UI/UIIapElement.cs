using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UIIapElement : MonoBehaviour
{
	[SerializeField]
	private Text iapDesc;
	[SerializeField]
	private Image image;
	[SerializeField]
	private Text price;
	[SerializeField]
	private GameObject bestDeal;
	[SerializeField]
	private GameObject popular;

	private IapOffer iapOffer;

	public void InitWithIapOffer(IapOffer _iapOffer)
	{
		this.iapOffer = _iapOffer;
		
		// Retrieve account of the specific IAP to verify it is setup in the store (this will throw an exception if not setup)
		// Catch this and just show the data from the config file
		ProductMetadata meta = null;
		try
		{
			meta = GameManager.Instance.purchaser.GetMetadataForProductId(this.iapOffer );
		}
		catch(System.Exception e)
		{
			BLLogger.LogException(e);
			meta = null;
		}

		if (meta != null)
		{
			this.iapDesc.text = meta.localizedDescription;
			this.price.text = meta.localizedPriceString;
		}
		else
		{
			// Debug to indicate what we're seeing is from cfg file
			if (GameManager.Instance.designInformation.PrefixIAPsWithCfg)
			{
				this.iapDesc.text = "CFG:" + _iapOffer.descriptionText;
				this.price.text = "CFG:" + _iapOffer.PriceString;
			}
			else
			{
				this.iapDesc.text = _iapOffer.descriptionText;
				this.price.text =_iapOffer.PriceString;
			}
		}

		this.image.sprite = _iapOffer.Image.Sprite;

		this.bestDeal.SetActive(_iapOffer.BestDeal);
		this.popular.SetActive(_iapOffer.Popular);
	}

	public void OnTap()
	{
		GameManager.Instance.purchaser.BuyProductID(this.iapOffer);
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.BuyIap);
	}
	
	private void OnUpdateUserDetailsSuccess()
	{
	}

	private void OnUpdateUserDetailsFailure(string reason)
	{
	}
}
