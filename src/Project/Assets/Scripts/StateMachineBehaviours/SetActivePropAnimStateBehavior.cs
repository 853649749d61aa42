/*
 * Animator state behaviour that hides a character's props when a state is entered and, on exit,
 * hides or re-shows them. It reaches the props through the CharacterAnimationEvents component on
 * the Animator's GameObject. affectProp1 and afffectProp2 pick which of prop and prop2 are
 * touched, and each missing prop is skipped.
 */
using UnityEngine;

public class SetActivePropAnimStateBehavior : StateMachineBehaviour
{
    public bool affectProp1 = true;
    public bool afffectProp2 = true;
    public bool disableOnEnter = true;
    public bool revertOnExit = true;
    public bool disableOnExit = false;
    private CharacterAnimationEvents animationEvents;
    private bool priorActiveState;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Fetched again on each enter and exit, so the Animator's GameObject must carry
        // CharacterAnimationEvents.
        animationEvents = animator.GetComponent<CharacterAnimationEvents>();
        if (disableOnEnter)
        {
            if (affectProp1 && animationEvents.prop != null)
            {
                animationEvents.prop.SetActive(false);
            }
            if (afffectProp2 && animationEvents.prop2 != null)
            {
                animationEvents.prop2.SetActive(false);
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Exit runs disableOnExit before revertOnExit, so with both set the props end up active.
        animationEvents = animator.GetComponent<CharacterAnimationEvents>();
        if (disableOnExit)
        {
            if (affectProp1 && animationEvents.prop != null)
            {
                animationEvents.prop.SetActive(false);
            }
            if (afffectProp2 && animationEvents.prop2 != null)
            {
                animationEvents.prop2.SetActive(false);
            }
        }
        if (revertOnExit)
        {
            if (affectProp1 && animationEvents.prop != null)
            {
                animationEvents.prop.SetActive(true);
            }
            if (afffectProp2 && animationEvents.prop2 != null)
            {
                animationEvents.prop2.SetActive(true);
            }
        }

    }


}
