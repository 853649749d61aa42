// Stand-in for Unity's UnityEngine.HideInInspector (an editor attribute; no effect here).
using System;

namespace UnityEngine
{
    public sealed class HideInInspector : Attribute
    {
    }
}
