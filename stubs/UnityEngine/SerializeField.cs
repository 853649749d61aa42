// Stand-in for Unity's UnityEngine.SerializeField: marks a private field as serialized (the Cloner and
// Resources' placeholders follow it).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
