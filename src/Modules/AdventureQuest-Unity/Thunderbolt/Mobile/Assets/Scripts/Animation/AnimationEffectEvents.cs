/*
 * Spawns particle prefabs and plays sound clips at this object's position. The public methods
 * choose them by index from serialized arrays or from a fixed combined entry. Each sound path
 * first checks the effects-sound preference on GameManager. Each spawned particle object is
 * scheduled for destruction after a delay.
 */
using UnityEngine;
/// <summary>
/// Pairs one particle prefab with one clip, so a single call fires both at the same place.
/// </summary>
[System.Serializable]

public class CombinedEffectEventData
{
    public ParticleSystem particle;
    public AudioClip audioClip;
}

public class AnimationEffectEvents : MonoBehaviour
{
    [SerializeField] private AudioClip[] audioClips;
    [SerializeField] private ParticleSystem[] particleSystems;
    [SerializeField] private CombinedEffectEventData[] combinedAudioParticleEvent;
    
    [SerializeField] private CombinedEffectEventData skadooshParticleEvent;
    
    public float skadooshParticleDuration = 5f;
    public bool skadooshEmitTop = true;
    public bool skadooshEmitLeft = true;
    public bool skadooshEmitRight = true;
    public bool skadooshEmitBottom = true;

    /// <summary>
    /// The index must fall inside particleSystems, or the array access throws before anything
    /// spawns.
    /// </summary>
    public void PlayParticleEffect(int index)
    {
        ParticleSystem ps = Instantiate(particleSystems[index], transform.position, transform.rotation);
        DestroyParticles(ps);
    }
    
    public void PlayAudioEffect(int index)
    {
        // PlayClipAtPoint creates a temporary audio source at this position, so the sound does not
        // follow this object.
        if (GameManager.Instance.userData.User.Preferences.soundPrefEffects)
        {
            AudioSource.PlayClipAtPoint(audioClips[index], transform.position);
        }
    }
    
    public void PlayCombinedEffect(int index)
    {
        ParticleSystem ps = Instantiate(combinedAudioParticleEvent[index].particle, transform.position, transform.rotation);
        DestroyParticles(ps);
        
        if (GameManager.Instance.userData.User.Preferences.soundPrefEffects)
        {
            AudioSource.PlayClipAtPoint(combinedAudioParticleEvent[index].audioClip, transform.position);
        }
    }
    
    /// <summary>
    /// Copies the four emit flags onto the spawned object only if it has a
    /// DirectionBasedParticleSystem.
    /// </summary>
    public void PlaySkadooshEffect()
    {
        ParticleSystem ps = Instantiate(skadooshParticleEvent.particle, transform.position, transform.rotation);
        DirectionBasedParticleSystem dpbs = ps.gameObject.GetComponent<DirectionBasedParticleSystem>();
        if (dpbs != null)
        {
            dpbs.emitTop = skadooshEmitTop;
            dpbs.emitLeft = skadooshEmitLeft;
            dpbs.emitRight = skadooshEmitRight;
            dpbs.emitBottom = skadooshEmitBottom;
        }
        if (GameManager.Instance.userData.User.Preferences.soundPrefEffects)
        {
            AudioSource.PlayClipAtPoint(skadooshParticleEvent.audioClip, transform.position);
        }
        // Uses the configurable duration instead of the fixed delay in DestroyParticles.
        Destroy(ps.gameObject, skadooshParticleDuration);
    }

    private void DestroyParticles(ParticleSystem particle)
    {
        // Destroys the object after a fixed 5 seconds, whatever the particle system's own length.
        Destroy(particle.gameObject, 5f);
    }
}
