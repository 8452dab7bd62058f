// Stand-in for Spine.AnimationState and Spine.TrackEntry (spine-csharp 4.x): one entry per track,
// advanced by the SkeletonAnimation stand-in; events fire when their time is crossed (each pass of
// a looping entry), Complete at the end of each pass. A non-looping entry holds its last frame
// after Complete. Mixing is kept as a value only: a replaced entry stops at once.
using System;
using System.Collections.Generic;
using StandIn;

namespace Spine
{
    public class TrackEntry
    {
        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        public int TrackIndex { get; }

        public Animation Animation { get; }

        /// <summary>Multiplies this entry's speed; 0 holds it.</summary>
        public float TimeScale { get; set; } = 1f;

        /// <summary>Seconds of crossfade from the previous entry (kept, not simulated).</summary>
        public float MixDuration { get; set; }

        internal bool Loop;

        /// <summary>Seconds this entry has run, scaled; grows past the duration.</summary>
        internal double TrackTime;

        /// <summary>False until the first update, which also fires events at time 0.</summary>
        internal bool Applied;

        public override string ToString() => Animation.Name;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        readonly SkeletonData _data;
        readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        internal AnimationState(SkeletonData data)
        {
            _data = data;
        }

        /// <summary>Raised for every entry that finishes a pass.</summary>
        public event TrackEntryDelegate Complete;

        /// <summary>Raised for every animation event crossed.</summary>
        public event TrackEntryEventDelegate Event;

        /// <summary>Plays the animation named <paramref name="animationName"/> on a track at once.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = _data.FindAnimation(animationName);
            if (animation == null)
                throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return SetAnimation(trackIndex, animation, loop);
        }

        /// <summary>Replaces whatever plays on the track with a new entry starting at time 0.</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (trackIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(trackIndex), "trackIndex must be >= 0.");
            if (animation == null)
                throw new ArgumentNullException(nameof(animation), "animation cannot be null.");
            while (_tracks.Count <= trackIndex)
                _tracks.Add(null);
            var entry = new TrackEntry(trackIndex, animation, loop);
            _tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>Advances every track by <paramref name="delta"/> seconds (times each entry's TimeScale).</summary>
        internal void Update(float delta)
        {
            // Entries set by a handler during this update start on the next one.
            foreach (TrackEntry entry in _tracks.ToArray())
            {
                if (entry != null && IsCurrent(entry))
                    Advance(entry, delta * entry.TimeScale);
            }
        }

        void Advance(TrackEntry entry, float delta)
        {
            double from = entry.TrackTime;
            double to = from + delta;
            bool first = !entry.Applied;
            entry.TrackTime = to;
            entry.Applied = true;
            List<Event> events = entry.Animation.Events;
            var times = new float[events.Count];
            for (int i = 0; i < times.Length; i++)
                times[i] = events[i].Time;
            Playback.Walk(from, to, first, entry.Animation.Duration, entry.Loop, times,
                i =>
                {
                    Engine.Guard(() => Event?.Invoke(entry, events[i]));
                    return IsCurrent(entry);
                },
                () =>
                {
                    Engine.Guard(() => Complete?.Invoke(entry));
                    return IsCurrent(entry);
                });
        }

        bool IsCurrent(TrackEntry entry) => entry.TrackIndex < _tracks.Count && _tracks[entry.TrackIndex] == entry;
    }
}
