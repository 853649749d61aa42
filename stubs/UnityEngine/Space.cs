// Stand-in for Unity's UnityEngine.Space (an editor attribute; no effect here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class Space : Attribute
    {
        public Space() { }
        /// <summary>
        /// The height is dropped here; Unity's attribute keeps it in its height field.
        /// </summary>
        public Space(float height) { }
    }
}
