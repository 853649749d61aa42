// Stand-in for Unity's UnityEngine.Texture: a blank texture asset.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }
}
