// Stand-in for Unity's assertions module: the code imports the namespace UnityEngine.Assertions and uses none of its types.
namespace UnityEngine.Assertions
{
    internal static class NamespaceMarker
    {
    }
}
