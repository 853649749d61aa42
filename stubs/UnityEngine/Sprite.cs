// Stand-in for Unity's UnityEngine.Sprite: a blank image asset (art is not loaded here).
using System;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }
}
