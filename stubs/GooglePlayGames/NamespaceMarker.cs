// Stand-in for the Google Play Games SDK: the code imports the namespace GooglePlayGames and uses none of its types.
namespace GooglePlayGames
{
    internal static class NamespaceMarker
    {
    }
}
