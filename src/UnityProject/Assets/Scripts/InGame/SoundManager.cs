using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

// Plays the sound effect configured for each trigger: config "SoundEffect" = {"<SoundEffectTrigger>": "<file>"}, the
// files being Sound assets (Resources "Sounds/"). Effects are off when the player turned them off (Preferences).
public class SoundManager
{
    private static SoundManager instance;

    public static SoundManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SoundManager();
            }
            return instance;
        }
    }

    private Dictionary<SoundEffectTrigger, Asset> sounds = new Dictionary<SoundEffectTrigger, Asset>();
    private bool effectsOn = true;

    public void ApplyConfig(ConfigManager config)
    {
        sounds = new Dictionary<SoundEffectTrigger, Asset>();
        foreach (KeyValuePair<string, JSONNode> kvp in config.GetJsonObject("SoundEffect"))
        {
            sounds.Add(kvp.Key.ToEnum<SoundEffectTrigger>(), new Asset(kvp.Value, AssetType.Sound));
        }
    }

    public void UpdateSoundSettings()
    {
        effectsOn = GameManager.Instance.userData.User.Preferences.soundPrefEffects;
    }

    public static void PlaySoundForTrigger(SoundEffectTrigger trigger)
    {
        Instance.Play(trigger);
    }

    private void Play(SoundEffectTrigger trigger)
    {
        Asset sound;
        if (effectsOn && sounds.TryGetValue(trigger, out sound))
        {
            AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>(sound.GetResourceLocation()), Vector3.zero);
        }
    }
}
