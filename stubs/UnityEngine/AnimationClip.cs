// Stand-in for Unity's UnityEngine.AnimationClip: a blank clip asset.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public WrapMode wrapMode { get; set; }
    }
}
