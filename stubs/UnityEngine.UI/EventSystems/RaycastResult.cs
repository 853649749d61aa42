// Stand-in for Unity's UnityEngine.EventSystems.RaycastResult: what a UI raycast hit.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
