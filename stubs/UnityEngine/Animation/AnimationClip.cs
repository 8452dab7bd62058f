// Stand-in for UnityEngine.AnimationClip and WrapMode (Unity 6 engine API): a blank placeholder
// clip with a name, a length, a wrap mode and named events at given times; no curves. Its data
// comes from JSON, e.g. {"length": 0.5, "wrapMode": "Once", "events": [{"name": "OnShown", "time": 0.5}]}.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        /// <summary>Takes the clip's mode; a clip in Default plays Once.</summary>
        Default = 0,
        /// <summary>Stops at the end and rewinds to 0.</summary>
        Once = 1,
        Loop = 2,
        PingPong = 4,
        /// <summary>Holds the last frame and keeps playing.</summary>
        ClampForever = 8
    }

    public class AnimationClip : Object
    {
        /// <summary>A named event (the method the engine sends to the object) at a clip-local time.</summary>
#pragma warning disable CS0649 // filled from JSON by the Resources stand-in
        [Serializable]
        internal sealed class ClipEvent
        {
            public string name;
            public float time;
        }
#pragma warning restore CS0649

        /// <summary>Length in seconds; a field (read-only in the engine) so that JSON and hosts can set it. A blank clip lasts 1 s.</summary>
        public float length = 1f;

        public WrapMode wrapMode;

        List<ClipEvent> events = new List<ClipEvent>();

        public AnimationClip()
        {
        }

        /// <summary>The events sorted by time (placeholder data read by the Animation stand-in).</summary>
        internal List<ClipEvent> SortedEvents()
        {
            var sorted = new List<ClipEvent>(events ?? new List<ClipEvent>());
            sorted.Sort((a, b) => a.time.CompareTo(b.time));
            return sorted;
        }
    }
}
