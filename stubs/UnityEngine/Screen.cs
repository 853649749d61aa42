// Stand-in for Unity's UnityEngine.Screen: the size of a phone screen in pixels (settable).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
    }
}
