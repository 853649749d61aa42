/*
 * Builds one playable champion from its config JSON. The constructor creates the champion's power
 * objects from prefabs under the game's powers container, loads its passive and triggered powers,
 * shuffler and tile set, and sets up downloadable icons. The offer, default skin and skin list are
 * looked up from their managers on first access and then cached. During play, ApplyTriggeredPowers
 * runs each triggered passive as a coroutine and hands all resulting actions back through one
 * callback. AddNeededAssets registers the icon and power assets that must be downloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

[System.Serializable]
public class Champ
{
	private string champId;
	public string champName;
	private DownloadableSprite champIcon;
	private DownloadableSprite champProfileIcon;
	public string tileBagLetters;

	private string    defaultSkinId;
	private Skin      defaultSkin;
	private bool      showInPicker;
	private Shuffler  shuffler;
	private List<Skin> skinsList;

	private ShopOffer primaryOffer;
	private string    primaryOfferId;
	private string    powerSummary;
	private string    powerSummaryTitle;
	private string    powerSummaryText;
	private TileSet   tileSet;



	public string  ChampAssetBundle { get; private set; }
	public int     AssetBundleVersion { get; private set; }


	/// <summary>
	/// The constructor runs in a fixed order and relies on GameManager, AssetManager and
	/// TileVisualsManager instances already existing.
	/// </summary>
	public Champ( string id, JSONObject infoObj )
	{
		champId = id;
		champNumber = (int)infoObj["ChampNumber"];
		var originalPowersPath = "Prefabs/Powers/";
		champName = (string)infoObj["Name"];
		if (infoObj["ShortName"] != null)
		{
			shortName = (string)infoObj["ShortName"];
		}
		else { shortName = champName; }
		tileBagLetters = (string)infoObj[ "TileBagLetters" ];

		// Load champ icon
		champIcon = new DownloadableSprite((string)infoObj["Icon"], AssetType.SkinSprite);
		champProfileIcon = new DownloadableSprite((string)infoObj["ProfileIcon"], AssetType.SkinSprite);

		// Load powers
		powers = new List<ChampPower>();
		// The list order decides the power numbers: the first entry becomes power 0 (normalPower)
		// and the second becomes power 1 (ultimatePower).
		if (infoObj[ "Powers" ] != null)
		{
			var powerArr = ConfigManager.ConvertToArray(infoObj[ "Powers" ].AsObject);
			foreach (JSONObject power in powerArr)
			{
				ChampPower prefab = AssetManager.GetPower( power[ "Power" ] );
				ChampPower powerObj;
				if( prefab )
					powerObj = UnityEngine.Object.Instantiate<ChampPower>(prefab);
				else
				{
					// A missing power prefab stops champion creation with an exception, so a
					// config naming an unknown power cannot yield a champion.
					throw new InvalidProgramException( "no prefab found: \"" + originalPowersPath + "" + power[ "Power" ] + "\"" );
				}

				// Passing false keeps the power's local transform values when it is parented to
				// the shared powers container.
				powerObj.gameObject.transform.SetParent( GameManager.Instance.powersContainer.transform, false );
				powerObj.LoadInfo( power);
				powers.Add( powerObj );
			}
		}

		passivePower = AssetManager.GetPassivePower((string)infoObj["PassivePower"]["Power"]);
		passivePower.LoadInfo( infoObj[ "PassivePower" ].AsObject );

		// Any value above zero shows the champion in the picker, while zero or a negative value
		// hides it.
		showInPicker = infoObj[ "ShowInPicker" ].AsInt > 0;

		descriptionText = infoObj[ "Description" ] ? (string)infoObj[ "Description" ] : string.Empty;

		defaultSkinId =  infoObj[ "DefaultSkin" ];
		primaryOfferId = null;
		primaryOffer = null;
		if( infoObj[ "PrimaryOffer" ] )
			primaryOfferId = infoObj[ "PrimaryOffer" ];

		triggeredPowers = new List<TriggeredPassive>();
		var trigPowers = ConfigManager.ConvertToArray(infoObj[ "TriggeredPowers" ].AsObject);
		foreach (JSONNode trigPower in trigPowers)
		{
			triggeredPowers.Add(new TriggeredPassive(trigPower.AsObject));
		}

		powerSummary = infoObj["PowerSummary"];
        powerSummaryTitle = infoObj[ "PowerSummaryTitle" ];
        powerSummaryText = infoObj[ "PowerSummaryText" ];

		shuffler = new Shuffler( infoObj[ "Shuffler" ].AsObject );

		tileSet = TileVisualsManager.Instance.TileSetForId( infoObj[ "TileSet" ] );

		// The tutorial name is kept only when a matching prefab loads from
		// Resources/Prefabs/Tutorials, so a stale name becomes null.
		if (infoObj["tutorialPrefab"])
		{
			TutorialPrefabString = infoObj["tutorialPrefab"];
			if (Resources.Load<GameObject>("Prefabs/Tutorials/" + TutorialPrefabString) == null)
			{
				TutorialPrefabString = null;
			}
		}

		ChampAssetBundle = infoObj[ "AssetBundle" ];
		// Configs without a bundle version are treated as version 1.
		if( infoObj[ "AssetBundleVersion" ] != null )
			AssetBundleVersion = infoObj[ "AssetBundleVersion" ];
		else
			AssetBundleVersion = 1;
	}

	public string    shortName { get; private set; }
	public int       champNumber { get; private set; }
	public Sprite    ChampIcon        { get { return champIcon.Sprite; } }
	public Sprite    ChampProfileIcon        { get { return champProfileIcon.Sprite; } }
	/// <summary>
	/// Returns the first character of the name, so "Ada" gives "A". The name must not be empty.
	/// </summary>
	public string    TileLetter { get { return champName.Substring( 0,1 ); } }
	public string    ChampId { get { return champId; } }
	public ChampPower normalPower { get { return GetPower( 0 ); } }
	public ChampPower ultimatePower { get { return GetPower( 1 ); } }
	public bool      ShowInPicker { get { return showInPicker; } }
	public Shuffler  Shuffler { get { return shuffler; } }
	public string    DescriptionText { get { return descriptionText; } }
	public string    PowerSummary { get { return powerSummary; } }
	public string    PowerSummaryTitle { get { return powerSummaryTitle; } }
	public string    PowerSummaryText { get { return powerSummaryText; } }
	public TileSet   TileSet { get { return tileSet; } }
	
	public List<ChampPower> powers;
	public PassivePower passivePower;

	public List<TriggeredPassive> triggeredPowers;

	private string descriptionText;

	public string TutorialPrefabString { get; private set; }

	/// <summary>
	/// The offer lookup is repeated on each access until it returns a value; a champion with no
	/// PrimaryOffer id always returns null.
	/// </summary>
	public ShopOffer PrimaryOffer
	{
		get {
			if ( primaryOffer == null && primaryOfferId != null )
				primaryOffer = GameManager.Instance.shopManager.OfferForId( primaryOfferId );
			return primaryOffer;
		}
	}

	/// <summary>
	/// Looked up once from SkinManager by the DefaultSkin id, then cached. A null result is looked
	/// up again on the next access.
	/// </summary>
	public Skin DefaultSkin
	{
		get
		{
			if( defaultSkin == null )
				defaultSkin = SkinManager.Instance.SkinForId( defaultSkinId );
			return defaultSkin;
		}
	}

	/// <summary>
	/// Returns null for any index outside the power list, so callers asking for power 1 on a
	/// single-power champion get null.
	/// </summary>
	public ChampPower GetPower( int powerNumber )
	{
		if( powerNumber >= powers.Count || powerNumber < 0 )
			return null;
		return powers[powerNumber];
	}

	public Sprite GetPowerIcon( int powerNumber )
	{
		return GetPower( powerNumber).PowerIcon;
	}

	public void ActivatePower( int powerNumber, int currentTurn )
	{
		ChampPower power = GetPower( powerNumber );
		power.ActivatePower( powerNumber );
	}

	/// <summary>
	/// Each triggered passive runs in list order on BoardMechanic's coroutine runner: first
	/// DoesApply decides whether it fires, then ApplyTrigger returns its actions. If a champion has
	/// two passives and only the first applies, producing two actions, the callback receives those
	/// two actions. The callback is invoked once, after every passive has been checked.
	/// </summary>
	public IEnumerator ApplyTriggeredPowers( TriggerTime time, Game game, Action<List<ActionTaken>> callback )
	{
		List<ActionTaken> retval = new List<ActionTaken>();
		foreach ( TriggeredPassive passive in triggeredPowers )
		{
			bool applies = false;
			yield return BoardMechanic.Instance.StartCoroutine( passive.DoesApply( time, game, ( bool ret ) => { applies = ret; } ) );
			if ( applies )
			{
				List<ActionTaken> results = null;
				yield return BoardMechanic.Instance.StartCoroutine( passive.ApplyTrigger( time, this, game, ( List<ActionTaken> ret ) => { results = ret; } ) );
				foreach ( ActionTaken a in results )
				{
					retval.Add( a );
				}
			}
		}
		callback.Invoke( retval );
	}

	/// <summary>
	/// Filled from SkinManager on first access and cached; later skin changes in SkinManager are
	/// not reflected.
	/// </summary>
	public List<Skin> SkinsList
	{
		get
		{
			if( skinsList == null )
				skinsList = SkinManager.Instance.AllSkinsForChamp( this );
			return skinsList;
		}
	}

	/// <summary>
	/// Registers the champion's icon, its profile icon and each active power's assets.
	/// </summary>
	public void AddNeededAssets()
	{
		champIcon.AddNeededAssets();
		champProfileIcon.AddNeededAssets();
		foreach( ChampPower power in powers )
		{
			power.AddNeededAssets();
		}
	}
}
