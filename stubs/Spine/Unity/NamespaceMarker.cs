// Stand-in for the Spine animation runtime's Unity part: the code imports the namespace Spine.Unity and uses none of its types.
namespace Spine.Unity
{
    internal static class NamespaceMarker
    {
    }
}
