// Stand-in for the Spine runtime's data types (Spine.SkeletonData, Animation, EventData, Event,
// Skeleton; spine-csharp 4.x): placeholder animations that have a name, a duration and named events
// at given times; no bones, slots or timelines.
using System.Collections.Generic;

namespace Spine
{
    public class EventData
    {
        public EventData(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>An event fired by an animation at a time (seconds from the animation's start).</summary>
    public class Event
    {
        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        public EventData Data { get; }

        public float Time { get; }
    }

    public class Animation
    {
        internal readonly List<Event> Events;

        internal Animation(string name, float duration, List<Event> events)
        {
            Name = name;
            Duration = duration;
            Events = events;
            Events.Sort((a, b) => a.Time.CompareTo(b.Time));
        }

        public string Name { get; }

        /// <summary>Seconds of one pass.</summary>
        public float Duration { get; }
    }

    public class SkeletonData
    {
        readonly List<Animation> _animations;

        internal SkeletonData(List<Animation> animations)
        {
            _animations = animations;
        }

        /// <summary>The animation named <paramref name="animationName"/>, or null.</summary>
        public Animation FindAnimation(string animationName)
        {
            foreach (Animation animation in _animations)
            {
                if (animation.Name == animationName)
                    return animation;
            }
            return null;
        }
    }

    public class Skeleton
    {
        internal Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; }

        /// <summary>Horizontal scale of the whole skeleton; negative mirrors it.</summary>
        public float ScaleX { get; set; } = 1f;
    }
}
