/*
 * Spawns, at a fixed point, the particle effect paired with the champion in
 * currentChampPowerActive, chosen from an inspector-filled list, and destroys it after
 * powerEffectDestroyTimer seconds.
 */
using UnityEngine;

public class RackTileAnimationEffectEvents : MonoBehaviour
{
    public ChampName currentChampPowerActive;
    public Transform particleSpawnPoint;
    public CharacterBasedEffect[] champPowerEffects;
    public float powerEffectDestroyTimer = 5;

    void Start()
    {

    }

    void Update()
    {

    }

    public void PlayPowerParticle()
    {
        ParticleSystem effect;
        foreach (CharacterBasedEffect cbe in champPowerEffects)
        {
            // Every matching entry spawns, so duplicate champions give several effects, and no
            // match spawns nothing.
            if (cbe.champ == currentChampPowerActive)
            {
                // Rotation comes from the prefab's own transform, not from the spawn point.
                effect = Instantiate(cbe.particleEffect, particleSpawnPoint.position, cbe.particleEffect.transform.rotation);
                Destroy(effect.gameObject, powerEffectDestroyTimer);
            }
        }
    }

    void DestroyPowerParticle()
    {

    }
}
[System.Serializable]
public class CharacterBasedEffect
{
    public ChampName champ;
    public ParticleSystem particleEffect;
}
