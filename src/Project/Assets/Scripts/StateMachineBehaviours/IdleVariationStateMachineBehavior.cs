/*
 * While its animator state runs, accumulates frame time and, whenever a random delay passes,
 * writes an idle variation number to an integer animator parameter.
 */
using UnityEngine;

public class IdleVariationStateMachineBehavior : StateMachineBehaviour
{
    private float timer;
    private float randomDelay;
    public float idleIntervalMin = 5;
    public float idleIntervalMax = 10;
    public string idleParameterName = "IdleVariationNumber";
    public int numberOfVariations = 1;
    private int randomVariationNumber = 1;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        timer = 0;
        // Drawn once per state entry, so every repeat during one visit waits the same delay.
        randomDelay = Random.Range(idleIntervalMin, idleIntervalMax);
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        timer += Time.deltaTime;
        if (timer > randomDelay)
        {
            if (numberOfVariations > 1)
            {
                // The int overload of Random.Range excludes its upper bound, so +1 makes
                // numberOfVariations reachable: with 3 this yields 1, 2 or 3.
                randomVariationNumber = Random.Range(1, numberOfVariations + 1);
            }
            animator.SetInteger(idleParameterName, randomVariationNumber);
            timer = 0;
        }
           
    }
}
