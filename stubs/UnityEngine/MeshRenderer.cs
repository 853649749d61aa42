// Stand-in for Unity's UnityEngine.MeshRenderer: a Renderer of a mesh (see Renderer).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
