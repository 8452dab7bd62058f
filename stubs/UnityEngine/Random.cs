// Stand-in for UnityEngine's Random (Unity 6 engine API): only the members the game calls, plus InitState.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The engine's shared random generator, backed by a System.Random. It starts from a random
    /// seed; InitState gives it a fixed one, so a run can be repeated.
    /// </summary>
    public static class Random
    {
        private static System.Random generator = new System.Random();

        /// <summary>Starts the sequence anew from seed.</summary>
        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        /// <summary>A random number from 0 to 1, both included.</summary>
        public static float value => (float)(generator.Next() / (double)(int.MaxValue - 1));

        /// <summary>A random point inside (or on) a circle of radius 1, spread evenly over its area.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = generator.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(value);
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }

        /// <summary>A random float from minInclusive to maxInclusive, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>
        /// A random integer from minInclusive up to but not including maxExclusive; minInclusive
        /// when the two are equal. When minInclusive is the larger, the result lies in
        /// (maxExclusive, minInclusive], as in the engine.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }

            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + NextBelow((long)maxExclusive - minInclusive));
            }

            return (int)(minInclusive - NextBelow((long)minInclusive - maxExclusive));
        }

        private static long NextBelow(long count)
        {
            return generator.NextInt64(count);
        }
    }
}
