/*
 * Describes one downloadable asset by its file name and kind, and works out every place the asset
 * lives from those two fields. The JSON constructor turns the feed's type string into an AssetType
 * through GetAssetType. GetAssetPath maps back to the same string, so the two round-trip for all
 * thirteen known kinds. From the kind, the class builds a download URL from the manager's base
 * URL, a local path under persistent storage, a Resources-style location with the extension
 * stripped, and an expected file extension.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class Asset {
    public string fileName;
    public AssetType assetType;

    /// <summary>
    /// Reads the "File" and "Type" keys; a type string it does not recognise gives
    /// AssetType.Unknown rather than failing.
    /// </summary>
    public Asset(JSONObject obj) {
        fileName = obj["File"];
        assetType = GetAssetType(obj["Type"]);
    }

    public Asset(string _fileName, AssetType _assetType) {
        fileName = _fileName;
        assetType = _assetType;
    }

    /// <summary>
    /// Matching is exact and case-sensitive: "Power" becomes PowerPrefab, while "power" or
    /// "PowerPrefab" fall through to Unknown.
    /// </summary>
    public AssetType GetAssetType(string type) {
        switch(type) {
            case "SkinSprite":
                return AssetType.SkinSprite;
            case "PowerIcon":
                return AssetType.PowerIcon;
            case "Power":
                return AssetType.PowerPrefab;
            case "PassivePower":
                return AssetType.PassivePowerPrefab;
            case "Material":
                return AssetType.MaterialsSprite;
            case "Objective":
                return AssetType.ObjectivesSprite;
            case "Tile":
                return AssetType.TilesSprite;
            case "Marketing":
                return AssetType.MarketingSprite;
            case "Sound":
                return AssetType.Sound;
            case "TextAsset":
                return AssetType.TextAsset;
            case "AnimatorPrefab":
                return AssetType.AnimatorPrefab;
            case "ClubIconSprite":
                return AssetType.ClubIconSprite;
            case "LetterTile":
                return AssetType.LetterTile;
        }

        return AssetType.Unknown;
    }

    /// <summary>
    /// Plain concatenation with no separator inserted, so any separator between base URL and file
    /// name has to come from baseUrl itself.
    /// </summary>
    public string getUrl() {
        return AssetManager.Instance.baseUrl + fileName;
    }

    /// <summary>
    /// Inverse of GetAssetType: returns the same string the feed uses, which getFilePath also uses
    /// as the on-disk folder name; Unknown and any value outside the switch give "Unknown".
    /// </summary>
    public static string GetAssetPath(AssetType type) {
        switch(type) {
            case AssetType.SkinSprite:
                return "SkinSprite";
            case AssetType.PowerIcon:
                return "PowerIcon";
            case AssetType.PowerPrefab:
                return "Power";
            case AssetType.PassivePowerPrefab:
                return "PassivePower";
            case AssetType.MaterialsSprite:
                return "Material";
            case AssetType.ObjectivesSprite:
                return "Objective";
            case AssetType.TilesSprite:
                return "Tile";
            case AssetType.MarketingSprite:
                return "Marketing";
            case AssetType.Sound:
                return "Sound";
            case AssetType.TextAsset:
                return "TextAsset";
            case AssetType.AnimatorPrefab:
                return "AnimatorPrefab";
            case AssetType.ClubIconSprite:
                return "ClubIconSprite";
            case AssetType.LetterTile:
                return "LetterTile";
        }

        return "Unknown";
    }

    /// <summary>
    /// Several kinds share a folder (skin sprites and power icons, and both power prefab kinds);
    /// text assets and unmatched kinds have no folder and give an empty prefix.
    /// </summary>
    public string GetResourcesDirectory() {
        switch(assetType) {
            case AssetType.SkinSprite:
                return "Textures/ChampsAndPowers/";
            case AssetType.PowerIcon:
                return "Textures/ChampsAndPowers/";
            case AssetType.PowerPrefab:
                return "Prefabs/Powers/";
            case AssetType.PassivePowerPrefab:
                return "Prefabs/Powers/";
            case AssetType.MaterialsSprite:
                return "Textures/Materials/";
            case AssetType.ObjectivesSprite:
                return "Textures/Objectives/";
            case AssetType.TilesSprite:
                return "Textures/TileColors/";
            case AssetType.MarketingSprite:
                return "Textures/Marketing/";
            case AssetType.Sound:
                return "Sounds/";
            case AssetType.TextAsset:
                return string.Empty;
            case AssetType.AnimatorPrefab:
                return "Animations/";
            case AssetType.ClubIconSprite:
                return "Textures/ClubIcons/";
            case AssetType.LetterTile:
                return "Tiles/";
        }

        return string.Empty;
    }

    /// <summary>
    /// Worked example: a PowerIcon named "fire.png" gives "Textures/ChampsAndPowers/fire".
    /// </summary>
    public string GetResourceLocation() {
        return RemoveExtension(GetResourcesDirectory() + fileName);
    }

    /// <summary>
    /// Example: a Sound named "hit.wav" resolves to persistentDataPath + "/Sound/hit.wav"; the
    /// folder comes from the GetAssetPath string, not from the Resources directory.
    /// </summary>
    public string getFilePath() {
        return Application.persistentDataPath + "/" + GetAssetPath(assetType) + "/" + fileName;
    }

    /// <summary>
    /// Prefab kinds and letter tiles return an empty extension, while a kind outside the switch
    /// returns the literal "Unknown", so empty and "Unknown" mean different things here.
    /// </summary>
    public string GetExtension() {
        switch(assetType) {
            case AssetType.SkinSprite:
                return ".png";
            case AssetType.PowerIcon:
                return ".png";
            case AssetType.PowerPrefab:
                return string.Empty;
            case AssetType.PassivePowerPrefab:
                return string.Empty;
            case AssetType.MaterialsSprite:
                return ".png";
            case AssetType.ObjectivesSprite:
                return ".png";
            case AssetType.TilesSprite:
                return ".png";
            case AssetType.MarketingSprite:
                return ".png";
            case AssetType.Sound:
                return ".wav";
            case AssetType.TextAsset:
                return ".txt";
            case AssetType.AnimatorPrefab:
                return string.Empty;
            case AssetType.ClubIconSprite:
                return ".png";
            case AssetType.LetterTile:
                return string.Empty;
        }

        return "Unknown";
    }

    /// <summary>
    /// Cuts at the last dot anywhere in the string, directory part included; a name with no dot
    /// comes back unchanged, e.g. "Sounds/hit" stays "Sounds/hit".
    /// </summary>
    static string RemoveExtension(string filename)
    {
        int lastIndex = filename.LastIndexOf('.'); 
        string filenameWithoutExtension;
        if(lastIndex == -1) {
            filenameWithoutExtension = filename; 
        }
        else {
            filenameWithoutExtension = filename.Substring(0, lastIndex); 
        }

        return filenameWithoutExtension;
    }
}
