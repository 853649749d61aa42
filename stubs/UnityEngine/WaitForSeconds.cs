// Stand-in for Unity's UnityEngine.WaitForSeconds: a coroutine resumes once Time.time has advanced that much.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
