// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData: a pointer (touch or mouse) event's values.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored; Unity's constructor keeps it in the base event
        /// data.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }

        public RaycastResult pointerPressRaycast { get; set; }
        public bool dragging { get; set; }
        public List<GameObject> hovered { get; set; } = new List<GameObject>();
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public int pointerId { get; set; }
        public GameObject pointerPress { get; set; }
    }
}
