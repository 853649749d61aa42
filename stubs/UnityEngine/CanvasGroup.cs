// Stand-in for Unity's UnityEngine.CanvasGroup: a plain holder of a group's alpha and input flags.
using System;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
