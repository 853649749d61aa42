// Stand-in for Unity's UnityEngine.Header (an editor attribute; no effect here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class Header : Attribute
    {
        public Header(string header) { }
    }
}
