using UnityEngine;

// Ends a particle effect gently: its systems stop emitting and the effect goes once the last particles have faded.
public class ParticleStopper : MonoBehaviour
{
    [SerializeField] private float fadeOutTime = 1f;

    public void StopParticle()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Stop();
        }
        Destroy(gameObject, fadeOutTime);
    }
}
