// Stand-in for Unity's UnityEngine.Canvas: a plain holder of a canvas's values (nothing is rendered).
using System;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }
}
