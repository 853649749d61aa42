// Stand-in for Unity's UnityEngine.AnimatorStateInfo: the state of an animator layer; here always a finished,
// non-looping state that matches no name.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime { get { return 1f; } }
        public float length { get { return 0f; } }
        public bool loop { get { return false; } }
        public bool IsName(string name) { return false; }
    }
}
