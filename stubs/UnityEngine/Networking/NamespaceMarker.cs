// Stand-in for Unity's networking module: the code imports the namespace UnityEngine.Networking and uses none of its types.
namespace UnityEngine.Networking
{
    internal static class NamespaceMarker
    {
    }
}
