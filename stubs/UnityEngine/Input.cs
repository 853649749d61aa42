// Stand-in for Unity's UnityEngine.Input: there is no device, so the touches and the mouse are state that a
// caller sets (none by default).
namespace UnityEngine
{
    public static class Input
    {
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Vector3 mousePosition { get; set; }
        public static bool[] mouseButtons { get; set; } = new bool[3];

        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetMouseButton(int button) { return mouseButtons[button]; }
    }
}
