// Stand-in for the Nice Vibrations haptics SDK: the code imports the namespace MoreMountains.NiceVibrations and uses none of its types.
namespace MoreMountains.NiceVibrations
{
    internal static class NamespaceMarker
    {
    }
}
