// Stand-in for the Facebook SDK for Unity: the code imports the namespace Facebook.Unity and uses none of its types.
namespace Facebook.Unity
{
    internal static class NamespaceMarker
    {
    }
}
