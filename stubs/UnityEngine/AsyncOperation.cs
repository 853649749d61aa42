// Stand-in for Unity's UnityEngine.AsyncOperation: an operation a coroutine can wait on until isDone.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
