using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

// The game's art and sound beyond the build: the files the config names (needed assets) are downloaded from the
// asset folder (AssetManager.BaseUrl in the config: a folder on this machine, relative to the data folder unless
// absolute; nothing is fetched from the network) into the data folder, where they take precedence over the
// Resources of the build. Also the power and tile prefabs from Resources, the skins' asset bundles (their 3D
// animators) and the players' profile pictures.
public class AssetManager : MonoBehaviour
{
    public static AssetManager Instance { get; private set; }

    [SerializeField] private Sprite invisiblePng;

    public string baseUrl;

    private List<Asset> neededAssets = new List<Asset>();
    private Dictionary<string, AssetBundleContainer> assetBundles = new Dictionary<string, AssetBundleContainer>();
    private Dictionary<string, Sprite> profileSprites = new Dictionary<string, Sprite>();

    private void Awake()
    {
        // Singleton
        if (Instance == null)
            Instance = this;
        else
            Destroy(this);
    }

    public Sprite InvisiblePng
    {
        get
        {
            return invisiblePng;
        }
    }

    public Sprite GetInvisblePng()
    {
        return invisiblePng;
    }

    public void ApplyConfig(ConfigManager config)
    {
        baseUrl = config.GetString("AssetManager.BaseUrl", string.Empty);
        if (!Path.IsPathRooted(baseUrl))
        {
            baseUrl = Application.persistentDataPath + "/" + baseUrl;
        }

        foreach (JSONNode node in config.GetJsonArray("AssetManager.Assets"))
        {
            AddNeededAsset(new Asset(node.AsObject));
        }
    }

    public void AddNeededAsset(Asset asset)
    {
        neededAssets.Add(asset);
    }

    // Copies each needed asset the asset folder has and the data folder has not yet, then calls onComplete (always)
    public void DownloadNeededFiles(Action onComplete)
    {
        List<Asset> assets = neededAssets;
        neededAssets = new List<Asset>();
        StartCoroutine(DownloadFiles(assets, onComplete));
    }

    private IEnumerator DownloadFiles(List<Asset> assets, Action onComplete)
    {
        yield return null;

        foreach (Asset asset in assets)
        {
            string filePath = asset.getFilePath();
            string sourcePath = asset.getUrl();
            if (File.Exists(filePath) || !File.Exists(sourcePath))
            {
                continue;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.Copy(sourcePath, filePath);
            }
            catch (Exception e)
            {
                BLLogger.LogError("Failed to download " + sourcePath);
                BLLogger.LogException(e);
            }
        }

        onComplete();
    }

    // A downloaded image, else the one in Resources
    public static Sprite GetSprite(Asset asset)
    {
        if (asset == null)
        {
            return null;
        }

        string filePath = asset.getFilePath();
        if (File.Exists(filePath))
        {
            return LoadSprite(filePath);
        }
        return Resources.Load<Sprite>(asset.GetResourceLocation());
    }

    private static Sprite LoadSprite(string filePath)
    {
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(filePath));
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    public static ChampPower GetPower(string powerName)
    {
        return Resources.Load<ChampPower>(new Asset(powerName, AssetType.PowerPrefab).GetResourceLocation());
    }

    public static PassivePower GetPassivePower(string powerName)
    {
        return Resources.Load<PassivePower>(new Asset(powerName, AssetType.PassivePowerPrefab).GetResourceLocation());
    }

    public static LetterTile GetLetterTile(string tileName)
    {
        return Resources.Load<LetterTile>(new Asset(tileName, AssetType.LetterTile).GetResourceLocation());
    }

    public static UIRackTile GetUIRackTile(string tileName)
    {
        return Resources.Load<UIRackTile>(new Asset(tileName, AssetType.LetterTile).GetResourceLocation());
    }

    #region Asset bundles

    // One bundle for each skin's AssetBundle, downloaded with the needed assets
    public void InitializeAssetBundles()
    {
        foreach (Skin skin in SkinManager.Instance.AllSkins())
        {
            string bundleName = skin.SkinAssetBundle;
            if (string.IsNullOrEmpty(bundleName) || assetBundles.ContainsKey(bundleName))
            {
                continue;
            }

            Asset bundleAsset = new Asset(bundleName, AssetType.AnimatorPrefab);
            AddNeededAsset(bundleAsset);
            assetBundles.Add(bundleName, new AssetBundleContainer(bundleName, null, bundleAsset.getFilePath()));
        }
    }

    // Null when the bundle is unknown or its file was not downloaded
    private AssetBundleContainer GetAssetBundle(string bundleName)
    {
        AssetBundleContainer container;
        if (!assetBundles.TryGetValue(bundleName, out container) || !File.Exists(new Asset(bundleName, AssetType.AnimatorPrefab).getFilePath()))
        {
            return null;
        }
        return container;
    }

    public void UnloadAssetBundle(string bundleName)
    {
        if (assetBundles.ContainsKey(bundleName))
        {
            assetBundles[bundleName].UnloadAssets();
        }
    }

    // A skin's 3D animator: a prefab in the skin's asset bundle, or in Resources for a skin without a bundle
    public static bool HasAnimator(Skin skin)
    {
        if (!skin.Has3D)
        {
            return false;
        }

        if (string.IsNullOrEmpty(skin.SkinAssetBundle))
        {
            return Resources.Load<Animator>(new Asset(skin.AnimatorName, AssetType.AnimatorPrefab).GetResourceLocation()) != null;
        }

        AssetBundleContainer container = Instance.GetAssetBundle(skin.SkinAssetBundle);
        return container != null && container.HasAsset(skin.AnimatorName);
    }

    // Null when the animator cannot be loaded
    public static Animator GetAnimatorForSkin(Skin skin)
    {
        if (string.IsNullOrEmpty(skin.SkinAssetBundle))
        {
            return Resources.Load<Animator>(new Asset(skin.AnimatorName, AssetType.AnimatorPrefab).GetResourceLocation());
        }

        AssetBundleContainer container = Instance.GetAssetBundle(skin.SkinAssetBundle);
        if (container == null)
        {
            return null;
        }

        GameObject prefab = container.LoadAsset(skin.AnimatorName);
        return prefab == null ? null : prefab.GetComponent<Animator>();
    }

    #endregion

    #region Profile pictures

    // Shows a player's profile picture in target once loaded. A picture is read only from a file on this machine
    // (a path or a file:// url); nothing is fetched from the network, so a web url leaves target as it is.
    public void GetProfileSprite(string url, string cacheKey, Image target, Action<Sprite> onLoaded = null)
    {
        Sprite sprite;
        if (!profileSprites.TryGetValue(cacheKey, out sprite))
        {
            string filePath = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (!File.Exists(filePath))
            {
                return;
            }

            sprite = LoadSprite(filePath);
            profileSprites[cacheKey] = sprite;
        }

        target.sprite = sprite;
        target.gameObject.SetActive(true);
        if (onLoaded != null)
        {
            onLoaded(sprite);
        }
    }

    #endregion
}
