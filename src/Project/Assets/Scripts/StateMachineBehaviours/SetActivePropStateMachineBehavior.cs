/*
 * On entering a sub-state machine, records whether the character's two props on
 * CharacterAnimationEvents are active and optionally hides the chosen ones; on leaving, either
 * hides them again or restores the recorded states. Enter must run before exit, since exit reads
 * the states saved at entry.
 */
using UnityEngine;

public class SetActivePropStateMachineBehavior : StateMachineBehaviour
{
    public bool disableProp1 = true;
    public bool disableProp2 = false;
    public bool disableOnEnter = true;
    public bool revertOnExit = true;
    public bool disableOnExit = false;
    private CharacterAnimationEvents animationEvents;
    private bool propPriorActiveState;
    private bool prop2PriorActiveState;

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        animationEvents = animator.GetComponent<CharacterAnimationEvents>();
        // A missing prop is recorded as inactive.
        propPriorActiveState = animationEvents.prop != null && animationEvents.prop.activeSelf;
        prop2PriorActiveState = animationEvents.prop2 != null && animationEvents.prop2.activeSelf;
        if (disableOnEnter)
        {
            if (disableProp1 && animationEvents.prop != null)
            {
                animationEvents.prop.SetActive(false);
            }
            if (disableProp2 && animationEvents.prop2 != null)
            {
                animationEvents.prop2.SetActive(false);
            }
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        animationEvents = animator.GetComponent<CharacterAnimationEvents>();
        // disableOnExit takes precedence: when both it and revertOnExit are set, props are hidden
        // and nothing is restored.
        if (disableOnExit)
        {
            if (disableProp1 && animationEvents.prop != null)
            {
                animationEvents.prop.SetActive(false);
            }
            if (disableProp2 && animationEvents.prop2 != null)
            {
                animationEvents.prop2.SetActive(false);
            }
        }
        else if (revertOnExit)
        {
            // Restores both props regardless of disableProp1 and disableProp2, so a prop that was
            // not hidden on entry is still reset to its entry state.
            if (animationEvents.prop != null)
            {
                animationEvents.prop.SetActive(propPriorActiveState);
            }
            if (animationEvents.prop2 != null)
            {
                animationEvents.prop2.SetActive(prop2PriorActiveState);
            }
        }

    }


}
