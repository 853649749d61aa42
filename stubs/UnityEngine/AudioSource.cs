// Stand-in for Unity's UnityEngine.AudioSource: no sound device here; playing a clip does nothing.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }
}
