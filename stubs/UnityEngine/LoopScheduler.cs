// The engine stand-in's own part (not a Unity API): the single-threaded TaskScheduler of the frame loop. Tasks
// queued to it (continuations of tasks continued while the loop runs) run between frames.
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityStandIn
{
    public sealed class LoopScheduler : TaskScheduler
    {
        readonly Queue<Task> queue = new Queue<Task>();

        protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) { return TryExecuteTask(task); }
        protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }

        internal void RunPending()
        {
            while (true)
            {
                Task task;
                lock (queue)
                {
                    if (queue.Count == 0) return;
                    task = queue.Dequeue();
                }
                TryExecuteTask(task);
                if (task.IsFaulted) Debug.LogException(task.Exception.InnerException);
            }
        }

        internal void Clear() { lock (queue) queue.Clear(); }
    }
}
