// Stand-in for Unity's UnityEngine.Sprite: a blank image asset (art is not loaded here).
using System;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, name = texture.name };
        }
    }
}
