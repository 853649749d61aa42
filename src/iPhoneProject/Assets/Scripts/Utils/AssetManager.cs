/*
 * Wraps an optional asset whose sprite AssetManager fetches on first read and then caches. A null
 * or empty file name leaves the asset null, and IsConfigured is then false.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;

public class DownloadableSprite
{
	private Sprite sprite;
	public Asset asset;

	public DownloadableSprite(string fileName, AssetType assetType)
	{
		if(!String.IsNullOrEmpty(fileName))
			asset = new Asset(fileName, assetType);
		else
			asset = null;
		
		sprite = null;
	}

	public bool IsConfigured { get { return asset != null; } }

	public Sprite Sprite
	{
		get
		{
			if(sprite == null)
				sprite = AssetManager.GetSprite(asset);

			return sprite;
		}
	}

	public void AddNeededAssets()
	{
		if(asset != null)
			AssetManager.Instance.AddNeededAsset(asset);
	}
}
