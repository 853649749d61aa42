// Stand-in for Unity's UnityEngine.Texture2D: a blank texture asset.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
