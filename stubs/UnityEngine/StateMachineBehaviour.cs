// Stand-in for Unity's UnityEngine.StateMachineBehaviour: the base of scripts on animator states (an animator here runs no states, so nothing calls them).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity derives this from ScriptableObject, not Object.
    /// </summary>
    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }
}
