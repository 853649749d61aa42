/*
 * Writes a fixed integer to the named Animator parameter each time the state is entered.
 */
using UnityEngine;

public class SetIntAnimStateBehavior : StateMachineBehaviour
{
    public string parameterName;
    public int value;
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger(parameterName, value);
    }
}
