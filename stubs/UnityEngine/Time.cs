// Stand-in for Unity's UnityEngine.Time: each frame of the stand-in's loop advances `time` by a fixed step
// (no sleeping); `realtimeSinceStartup` is the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameStep = 1f / 30f;
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; internal set; }
        public static float deltaTime { get { return FrameStep; } }
        public static float smoothDeltaTime { get { return FrameStep; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }
}
