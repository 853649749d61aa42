// Stand-in for Unity's UnityEngine.TouchScreenKeyboard: the on-screen keyboard (none here).
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled, LostFocus }

        public Status status { get; set; }
    }
}
