// Stand-in for Unity's UnityEngine.Texture2D: a blank texture asset.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {

    }
}
