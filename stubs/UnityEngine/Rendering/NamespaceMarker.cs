// Stand-in for Unity's rendering module: the code imports the namespace UnityEngine.Rendering and uses none of its types.
namespace UnityEngine.Rendering
{
    internal static class NamespaceMarker
    {
    }
}
