/*
 * Holds one club icon choice read from JSON: its id, a downloadable icon sprite, a sort order, and
 * whether the picker shows it.
 */
using SimpleJSON;
using UnityEngine;

public class ClubIconOption
{
	public string id;
	DownloadableSprite icon;
	public float  sortOrder;
	public bool  showInPicker;


	public ClubIconOption( JSONObject node )
	{
		id = node[ "ID" ];
		icon = new DownloadableSprite( node[ "Icon" ], AssetType.ClubIconSprite );
		sortOrder =         node[ "SortOrder" ];
		showInPicker =      node[ "ShowInPicker" ];
	}

	public Sprite Icon { get { return icon.Sprite; } }

	public void AddNeededAssets()
	{
	}
}
