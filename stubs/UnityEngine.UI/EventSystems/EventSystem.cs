// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the scene's event system (current while enabled)
// and the selected object. There is no screen to raycast against, so a raycast finds what a caller has put in
// Hits (nothing by default).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public List<RaycastResult> Hits { get; } = new List<RaycastResult>();
        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.AddRange(Hits); }
        public bool IsPointerOverGameObject(int pointerId) { return Hits.Count > 0; }
    }
}
