// Stand-in for Unity's serialization attributes: the code imports the namespace UnityEngine.Serialization and uses none of its types.
namespace UnityEngine.Serialization
{
    internal static class NamespaceMarker
    {
    }
}
