// Stand-in for Unity's UnityEngine.UI.LayoutRebuilder: there is no layout pass here, so a rebuild does nothing.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
