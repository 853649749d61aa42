// Stand-in for Unity's UnityEngine.SpriteRenderer: a plain holder of a sprite and colour (nothing is rendered).
using System;

namespace UnityEngine
{
    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public int sortingOrder { get; set; }
        public Vector2 size { get; set; }
    }
}
