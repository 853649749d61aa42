/*
 * Fires a blink trigger on the Animator after a random wait between blinkDelayMin and
 * blinkDelayMax seconds, re-rolled each time the state is entered.
 */
using UnityEngine;

public class BlinkingStateMachineBehaviour : StateMachineBehaviour
{
    private float timer;
    private float randomDelay;
    public float blinkDelayMin = 4;
    public float blinkDelayMax = 10f;
    public string blinkParameterName = "Blink";

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        timer = 0;
        randomDelay = Random.Range(blinkDelayMin, blinkDelayMax);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        timer += Time.deltaTime;
        // Once past the delay, the trigger is set on every update until the state is left;
        // re-entry resets the timer.
        if (timer > randomDelay)
        {
            animator.SetTrigger(blinkParameterName);
        }
    }
}
