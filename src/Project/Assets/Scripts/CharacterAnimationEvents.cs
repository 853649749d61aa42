/*
 * Animation-event receiver for a character: the Animator calls its public methods to show or hide
 * two prop objects (at once or after a delay), to spawn and stop idle and power particle effects
 * at mount points, and to play or stop sounds by name. Each frame, Update reads the Animator float
 * "ScaleCurve" to grow the character from zero scale while sliding it back from a position offset,
 * and keeps spawned particles on their mount points. Start must run first, since it caches the
 * Animator and the resting scale that Update lerps toward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterAnimationEvents : MonoBehaviour
{
    public GameObject prop;
    public GameObject prop2;
    public ParticleSystem idleParticle;
    public bool modifyIdleColor;
    public Transform idleMountPoint;
    public ParticleSystem powerParticle;
    public bool modifyPowerColor;
    public Transform powerMountPoint;
    public bool useChampSpriteAsPowerMount;
    /// <summary>
    /// Local-position offset applied when ScaleCurve is 0; it shrinks to nothing as the curve
    /// reaches 1.
    /// </summary>
    public Vector3 scalingPositionOffset;
    private Animator animator;
    private ParticleSystem idleParticleInstance;
    private ParticleSystem powerParticleInstance;
    private Vector3 scaleInitialPosition;
    private Vector3 initialScale;
    /// <summary>
    /// True while a scale-in is under way, so the start position is captured once per scale-in
    /// rather than every frame.
    /// </summary>
    private bool isScalingPosition;
    private float lastFrameScalingValue;
    /// <summary>
    /// Full path including the sub-state machine, compared against layer 0's current state;
    /// idleAnimName is the plain state name passed to Play.
    /// </summary>
    public string idleAnimNameAndSubState = "idles.Idle Prop";
    public string idleAnimName = "Idle Prop";
    public Color idleParticleColor = Color.white;
    public bool autoDestroyIdleParticle = true;
    /// <summary>
    /// Seconds before destruction, used both for auto-destroy and when StopIdleParticle finds no
    /// ParticleStopper on the instance.
    /// </summary>
    public float idleDestroyDelay = 5;
    public bool idleParentedToPoint = true;
    public Color powerParticleColor = Color.white;
    public bool autoDestroyPowerParticle = true;
    public float powerDestroyDelay = 5;
    public bool powerParentedToPoint = true;
    public bool useRandomStartTime = true;

    // Start is called before the first frame update
    void Start()
    {
        // An Animator must be on this same GameObject, because Start and Update both read from it.
        animator = GetComponent<Animator>();
        // Captured once, so every scale-in lerps from zero up to this scale.
        initialScale = animator.transform.localScale;
        if (useRandomStartTime)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(idleAnimNameAndSubState))
            {
                // Restarts the idle on layer 0 at a random normalized time in [0,1], so characters
                // placed together start at different points of the loop.
                animator.Play(idleAnimName, 0, Random.Range(0f, 1f));
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Values below 1 mean a scale-in is running; at 1 or above, position and scale are left
        // alone.
        if (animator.GetFloat("ScaleCurve") < 1)
        {
            if (isScalingPosition == false)
            {
                // The first frame of a scale-in only records the resting position, so the position
                // offset takes effect from the next frame while scale is set at once.
                scaleInitialPosition = animator.transform.localPosition;
                isScalingPosition = true;
            }
            else
            {
                // Example: with offset (0,1,0) and curve 0.25, position = start + (0,0.75,0); at
                // curve 1 it would equal the start position.
                animator.transform.localPosition = Vector3.Lerp(scaleInitialPosition + scalingPositionOffset, scaleInitialPosition, animator.GetFloat("ScaleCurve"));
            }
            // This object's transform is the animator's transform, so with curve 0.5 the scale is
            // half of initialScale.
            transform.localScale = Vector3.Lerp(Vector3.zero, initialScale, animator.GetFloat("ScaleCurve"));
        }
        else
        {
            // Reset so the next scale-in captures a fresh start position.
            isScalingPosition = false;
        }
        // Instances are spawned unparented, so following is done by copying the mount point's
        // world position each frame, with rotation left unchanged; a destroyed instance compares
        // equal to null, which ends the follow.
        if (idleParticleInstance != null && idleParentedToPoint)
        {
            idleParticleInstance.transform.position = idleMountPoint.position;
        }
        if (powerParticleInstance != null && powerParentedToPoint)
        {
            powerParticleInstance.transform.position = powerMountPoint.position;
        }
    }
    public void ShowProp()
    {
        if (prop != null)
        {
            prop.SetActive(true);
        }
    }
    /// <summary>
    /// The null check happens inside the coroutine, after the delay.
    /// </summary>
    public void ShowProp(float delay)
    {
        StartCoroutine(DoDelayedToggleState(prop, delay, true));
    }
    public void HideProp()
    {
        if (prop != null)
        {
            prop.SetActive(false);
        }
    }

    public void HideProp(float delay)
    {
        if (prop != null)
        {
            StartCoroutine(DoDelayedToggleState(prop, delay, false));
        }
    }

    public void ShowProp2()
    {
        if (prop2 != null)
        {
            prop2.SetActive(true);
        }
    }
    public void ShowProp2(float delay)
    {
        StartCoroutine(DoDelayedToggleState(prop2, delay, true));
    }
    public void HideProp2()
    {
        if (prop2 != null)
        {
            prop2.SetActive(false);
        }
    }

    public void HideProp2(float delay)
    {
        if (prop2 != null)
        {
            StartCoroutine(DoDelayedToggleState(prop2, delay, false));
        }
    }

    public void PlayIdleParticle()
    {
        // Overwrites any earlier instance reference, so an older effect stops following the mount
        // point and can no longer be stopped through StopIdleParticle.
        idleParticleInstance = Instantiate(idleParticle, idleMountPoint.position, idleMountPoint.rotation) as ParticleSystem;
        if (modifyIdleColor)
        {
            // GetComponentsInChildren includes the root system, so every system in the effect gets
            // the same start color.
            ParticleSystem[] psc = idleParticleInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in psc)
            {
                var main = ps.main;
                main.startColor = idleParticleColor;
            }
        }
        if (autoDestroyIdleParticle)
        {
            // Scheduled now and runs whether or not StopIdleParticle is called later.
            Destroy(idleParticleInstance.gameObject, idleDestroyDelay);
        }
    }

    public void StopIdleParticle()
    {
        if (idleParticleInstance != null)
        {
            // If the instance carries a ParticleStopper, stopping is handed to its StopParticle;
            // otherwise the instance is destroyed after idleDestroyDelay.
            ParticleStopper ps = idleParticleInstance.GetComponent<ParticleStopper>();
            if (ps != null)
            {

                ps.StopParticle();
            }
            else
            {
                Destroy(idleParticleInstance.gameObject, idleDestroyDelay);
            }
        }
    }

    public void PlayPowerParticle()
    {
        // Mirrors PlayIdleParticle with the power fields; the same overwrite, recolor and
        // auto-destroy rules apply.
        powerParticleInstance = Instantiate(
            powerParticle, powerMountPoint.position, powerMountPoint.rotation) as ParticleSystem;

        if (modifyPowerColor)
        {
            ParticleSystem[] psc = powerParticleInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in psc)
            {
                var main = ps.main;
                main.startColor = powerParticleColor;
            }
        }
        if (autoDestroyPowerParticle)
        {
            Destroy(powerParticleInstance.gameObject, powerDestroyDelay);
        }
    }

    public void StopPowerParticle()
    {
        if (powerParticleInstance != null)
        {
            // Same fallback as StopIdleParticle, but with powerDestroyDelay.
            ParticleStopper ps = powerParticleInstance.GetComponent<ParticleStopper>();
            if (ps != null)
            {
                
                ps.StopParticle();
            }
            else
            {
                Destroy(powerParticleInstance.gameObject, powerDestroyDelay);
            }
        }
    }

    IEnumerator DoDelayedToggleState(GameObject target, float delay, bool state)
    {
        // WaitForSeconds counts scaled time, so a time scale of 0 holds the toggle back.
        yield return new WaitForSeconds(delay);
        // Checked after the wait because the target may have been destroyed meanwhile.
        if (target != null)
        {
            target.SetActive(state);
        }
    }
    public void PlayCharacterSound(string audioItemName)
    {
        // Passes the animation event's string argument straight to AudioController.Play.
        AudioController.Play(audioItemName);
    }

    public void StopCharacterSound(string audioItemName)
    {
        AudioController.Stop(audioItemName);
    }
}
