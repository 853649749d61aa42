/*
 * Sets the named Animator integer to parameterInValue on state entry and to parameterOutValue on
 * exit, so the parameter shows whether the state is active.
 */
using UnityEngine;

public class SetIntParameterStateMachineBehaviour : StateMachineBehaviour
{
    public string parameterName;
    public int parameterInValue;
    public int parameterOutValue;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger(parameterName, parameterInValue);
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger(parameterName, parameterOutValue);
    }
}
