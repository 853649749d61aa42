// Stand-in for Unity's UnityEngine.Collider: a plain component that a physics ray can hit.
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}
