/*
 * Describes one champion skin built from config JSON: its images, tile prefabs, tile set, shop
 * offer and optional 3D animator. The owning champion and the shop offer are looked up lazily by
 * id. When the skin lacks a profile icon or tile set, the champion's are used instead. The
 * animator name is cleared if the animator is missing or fails to load, which turns Has3D off.
 */
using UnityEngine;

public class Skin
{
	private string       id;
	private string       icon;
	private DownloadableSprite   image;
	private DownloadableSprite skinProfileIcon;
	private string       champId;
	private Champ        champ;
	private string       name;
	private string       descriptionText;
	private ShopOffer    primaryOffer;
	private string       primaryOfferId;
	private int          skinShopOrder;
	private string       animatorName;

	public LetterTile    letterTile;
	public UIRackTile    rackTile;
	private TileSet      tileSet;

	public string        SkinId         { get { return id; } }
	public string        ChampId        { get { return champId; } }
	public string        Name           { get { return name; } }
	public string        DescriptionText { get { return descriptionText; } }
	public int           SkinShopOrder  { get { return skinShopOrder; } }
	public string        SkinAssetBundle { get; private set; }
	public int           AssetBundleVersion { get; private set; }
	public ShopOffer     PrimaryOffer
	{
		get {
			if ( primaryOffer == null && primaryOfferId != null )
				primaryOffer = GameManager.Instance.shopManager.OfferForId( primaryOfferId );
			return primaryOffer;
		}
	}
	public Sprite        Image       { get { return image.Sprite; } }
	public Sprite        Icon        { get { return Image; } }
	/// <summary>
	/// Uses the skin's own profile icon when the config gave one, otherwise the champion's profile
	/// icon.
	/// </summary>
	public Sprite        SkinProfileIcon { get { return skinProfileIcon != null ? skinProfileIcon.Sprite : this.Champ.ChampProfileIcon; } }
	/// <summary>
	/// Becomes false once InitAnimator or FailedToLoadAnimator clears the animator name.
	/// </summary>
	public bool          Has3D       { get { return !string.IsNullOrEmpty( AnimatorName ); } }
	public string        AnimatorName { get { return animatorName; } }
	public LetterTile    LetterTile  { get { return letterTile; } }
	public UIRackTile    RackTile  { get { return rackTile; } }
	/// <summary>
	/// A skin without its own TileSet shares its champion's tile set.
	/// </summary>
	public TileSet       TileSet     { get { return ( tileSet != null ) ? tileSet : Champ.TileSet; } }
	/// <summary>
	/// The champion is looked up by ChampId on first use and cached; a null lookup is retried on
	/// the next access.
	/// </summary>
	public Champ         Champ {
		get
		{
			if( champ == null )
				champ = ChampManager.Instance.ChampForId( champId );
			return champ;
		}
	}

	public Skin( string _id, SimpleJSON.JSONObject obj )
	{
		id = _id;
		champId = obj[ "ChampId" ];
		// A skin without a Name uses its id as the display name.
		name = obj[ "Name" ] == null ? id : (string)obj[ "Name" ];
		SkinAssetBundle = obj[ "AssetBundle" ];
		if( obj[ "AssetBundleVersion" ] != null )
			AssetBundleVersion = obj[ "AssetBundleVersion" ];
		else
			AssetBundleVersion = 1;

		// The Image key wins; Icon is used only when Image is absent, and both Image and Icon
		// return this same sprite.
		image = new DownloadableSprite( obj[ "Image" ] == null ? obj[ "Icon" ] : obj[ "Image" ], AssetType.SkinSprite);
		descriptionText = obj[ "Description" ] ? (string)obj[ "Description" ] : string.Empty;
		primaryOfferId = null;
		primaryOffer = null;
		if( obj[ "PrimaryOffer" ] )
			primaryOfferId = obj[ "PrimaryOffer" ];
		skinShopOrder = obj[ "SkinShopOrder" ];
		animatorName = obj[ "3DAnimatorName" ];

		letterTile = null;
		if( obj["TilePrefab"] != null )
		{
			letterTile = AssetManager.GetLetterTile( obj["TilePrefab"] );
		}
		// Falls back to the Chiclet tile both when no TilePrefab is given and when the named
		// prefab is not found.
		if( letterTile == null )
		{
			letterTile = AssetManager.GetLetterTile( "Chiclet" );
		}

		rackTile = null;
		if( obj["RackTilePrefab"] != null )
		{
			rackTile = AssetManager.GetUIRackTile( obj["RackTilePrefab"] );
		}
		// The same fallback applies to the rack tile, using RackChiclet.
		if( rackTile == null )
		{
			rackTile = AssetManager.GetUIRackTile( "RackChiclet" );
		}

		tileSet = null;
		if( obj[ "TileSet" ] != null )
		{
			tileSet = TileVisualsManager.Instance.TileSetForId( obj[ "TileSet" ] );
		}

		if (obj["ProfileIcon"] != null)
		{
			skinProfileIcon = new DownloadableSprite( obj["ProfileIcon"], AssetType.SkinSprite );
		}
		else
		{
			skinProfileIcon = null;
		}
	}

	/// <summary>
	/// The profile icon is optional, so it is registered only when present.
	/// </summary>
	public void AddNeededAssets()
	{
		image.AddNeededAssets();
		skinProfileIcon?.AddNeededAssets();
	}

	/// <summary>
	/// Clears the animator name when AssetManager has no animator for this skin, so the skin is
	/// then shown without 3D.
	/// </summary>
	public void InitAnimator()
	{
		if (!AssetManager.HasAnimator(this))
        {
			animatorName = null;
		}
	}

	public void FailedToLoadAnimator()
    {
		BLLogger.LogError("Failed to load animator '" + animatorName + "' for skin '" + SkinId + "'");
		animatorName = null;
    }
}
