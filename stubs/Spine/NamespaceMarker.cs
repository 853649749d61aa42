// Stand-in for the Spine animation runtime: the code imports the namespace Spine and uses none of its types.
namespace Spine
{
    internal static class NamespaceMarker
    {
    }
}
