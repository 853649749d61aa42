// Stand-in for Unity's UnityEngine.ParticleSystem: a plain holder (nothing is emitted or rendered).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public Color startColor { get; set; }
        }

        [NonSerialized] MainModule mainModule;

        public MainModule main { get { return mainModule; } }

        public void Play() { }
        public void Stop() { }
        public void Simulate(float t) { }
    }
}
