// Stand-in for Unity's UnityEngine.AnimatorClipInfo: the clip an animator plays (here none plays).
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get { return null; } }
    }
}
