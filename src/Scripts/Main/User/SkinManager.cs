/*
 * Keeps each configured skin by id and answers lookups by id or by champ. ApplyConfig rebuilds the
 * table from config "Skins" and only then resolves AISkin from config "AISkin", so the lookup
 * finds the new skins. Asset gathering and animator setup are passed on to each skin in turn.
 */
using System.Collections.Generic;
using SimpleJSON;

public class SkinManager
{
    private static SkinManager instance;

    private Dictionary<string, Skin> skins = new Dictionary<string, Skin>();

    public static SkinManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SkinManager();
            }

            return instance;
        }
    }

    // The skin bots wear when their config names none
    public Skin AISkin { get; private set; }

    public void ApplyConfig(ConfigManager config)
    {
        skins = new Dictionary<string, Skin>();
        foreach (KeyValuePair<string, JSONNode> kvp in config.GetJsonObject("Skins"))
        {
            skins.Add(kvp.Key, new Skin(kvp.Key, kvp.Value.AsObject));
        }

        // An AISkin id that isn't in the table makes SkinForId throw, which ends ApplyConfig after
        // the skin table has already been replaced.
        AISkin = SkinForId(config.GetString("AISkin"));
    }

    public bool IsSkinId(string skinId)
    {
        return skins.ContainsKey(skinId);
    }

    /// <summary>
    /// Throws instead of returning null; callers unsure of an id can ask IsSkinId first.
    /// </summary>
    public Skin SkinForId(string skinId)
    {
        if (!skins.ContainsKey(skinId))
        {
            throw new UnknownSkinException("Unknown skin: " + skinId);
        }

        return skins[skinId];
    }

    public IEnumerable<Skin> AllSkins()
    {
        return skins.Values;
    }

    /// <summary>
    /// A linear scan over all skins, matched on ChampId; a champ without skins gets an empty list.
    /// </summary>
    public List<Skin> AllSkinsForChamp(Champ champ)
    {
        List<Skin> champSkins = new List<Skin>();
        foreach (Skin skin in skins.Values)
        {
            if (skin.ChampId == champ.ChampId)
            {
                champSkins.Add(skin);
            }
        }

        return champSkins;
    }

    public void AddNeededAssets()
    {
        foreach (Skin skin in skins.Values)
        {
            skin.AddNeededAssets();
        }
    }

    public void InitAnimators()
    {
        foreach (Skin skin in skins.Values)
        {
            skin.InitAnimator();
        }
    }
}
