// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData: what a UI event handler receives.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public GameObject selectedObject { get; set; }
    }
}
