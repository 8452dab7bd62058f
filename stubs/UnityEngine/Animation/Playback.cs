// Stand-in helper for the engine's and Spine's animation clocks: which events and loop ends a
// playhead crosses in one step. Shared by the Animation and SkeletonAnimation stand-ins.
using System;
using System.Collections.Generic;

namespace StandIn
{
    internal static class Playback
    {
        /// <summary>
        /// Walks a playhead from <paramref name="from"/> to <paramref name="to"/> (seconds since the
        /// start, unwrapped) over a clip of <paramref name="duration"/> seconds, and reports in time
        /// order every event time crossed (<paramref name="eventTimes"/> are clip-local and sorted)
        /// and every end of a pass. The span is (from, to]; on the <paramref name="first"/> step it
        /// is [from, to], so events at time 0 fire. A non-looping clip has one pass only. A callback
        /// returning false stops the walk (the entry was replaced or stopped).
        /// </summary>
        internal static void Walk(double from, double to, bool first, float duration, bool loop,
            IReadOnlyList<float> eventTimes, Func<int, bool> onEvent, Func<bool> onEnd)
        {
            if (duration <= 0f)
            {
                if (first)
                {
                    for (int i = 0; i < eventTimes.Count; i++)
                    {
                        if (eventTimes[i] <= 0f && !onEvent(i))
                            return;
                    }
                }
                if (loop || first)
                    onEnd();
                return;
            }

            bool Inside(double t) => (t > from || (first && t >= from)) && t <= to;

            long firstCycle = first || !loop ? 0 : (long)Math.Floor(from / duration);
            long lastCycle = loop ? (long)Math.Floor(to / duration) : 0;
            for (long cycle = firstCycle; cycle <= lastCycle; cycle++)
            {
                double start = cycle * (double)duration;
                for (int i = 0; i < eventTimes.Count; i++)
                {
                    float local = eventTimes[i];
                    if (local < 0f || local > duration)
                        continue;
                    if (Inside(start + local) && !onEvent(i))
                        return;
                }
                if (Inside(start + duration) && !onEnd())
                    return;
            }
        }
    }
}
