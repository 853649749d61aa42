// Stand-in for Unity's UnityEngine.UI.VerticalLayoutGroup: there is no layout pass here; a plain component.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : UIBehaviour
    {
    }
}
