// Stand-in for Unity's UnityEngine.AudioClip: a blank sound asset (no device here).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {

    }
}
