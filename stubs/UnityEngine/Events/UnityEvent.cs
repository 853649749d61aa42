// Stand-in for Unity's UnityEngine.Events.UnityEvent: listeners added at run time, called in order by Invoke.
// Listeners are not serialized (a copied object starts with none, as in Unity for run-time listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        /// <summary>
        /// Removes only one copy of a listener added twice; Unity removes all.
        /// </summary>
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}
