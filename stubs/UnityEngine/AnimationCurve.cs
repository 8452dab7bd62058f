// Stand-in for UnityEngine's AnimationCurve and Keyframe (Unity 6 engine API): only the members the game calls.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>One key of a curve: a value at a time, with the slopes going in and out of it.</summary>
    public struct Keyframe : IEquatable<Keyframe>
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        /// <summary>A key with flat (zero) tangents.</summary>
        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time
        {
            get => m_Time;
            set => m_Time = value;
        }

        public float value
        {
            get => m_Value;
            set => m_Value = value;
        }

        public float inTangent
        {
            get => m_InTangent;
            set => m_InTangent = value;
        }

        public float outTangent
        {
            get => m_OutTangent;
            set => m_OutTangent = value;
        }

        public bool Equals(Keyframe other)
        {
            return m_Time.Equals(other.m_Time) && m_Value.Equals(other.m_Value)
                && m_InTangent.Equals(other.m_InTangent) && m_OutTangent.Equals(other.m_OutTangent);
        }

        public override bool Equals(object other)
        {
            return other is Keyframe keyframe && Equals(keyframe);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_Time, m_Value, m_InTangent, m_OutTangent);
        }
    }

    /// <summary>
    /// A curve through keys, kept sorted by time. Between two keys it is the cubic Hermite
    /// spline of their values and tangents (an infinite tangent makes a step); before the first
    /// key and after the last it holds their values (the engine's default Clamp wrap mode).
    /// Weighted tangents are not kept.
    /// </summary>
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        /// <summary>A curve without keys.</summary>
        public AnimationCurve()
        {
            m_Keys = Array.Empty<Keyframe>();
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>A copy of the keys, sorted by time; setting it replaces them all.</summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                // OrderBy is stable, so keys at the same time keep their given order.
                m_Keys = (value ?? Array.Empty<Keyframe>()).OrderBy(key => key.time).ToArray();
            }
        }

        /// <summary>The curve's value at time; 0 for a curve without keys.</summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0f;
            }

            Keyframe first = m_Keys[0];
            if (m_Keys.Length == 1 || time <= first.time)
            {
                return first.value;
            }

            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }

            int index = 0;
            while (index < m_Keys.Length - 2 && time >= m_Keys[index + 1].time)
            {
                index++;
            }

            return Interpolate(m_Keys[index], m_Keys[index + 1], time);
        }

        private static float Interpolate(Keyframe from, Keyframe to, float time)
        {
            float span = to.time - from.time;
            if (span <= 0f)
            {
                return to.value;
            }

            if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
            {
                return from.value;
            }

            float t = (time - from.time) / span;
            float t2 = t * t;
            float t3 = t2 * t;

            float startWeight = 2f * t3 - 3f * t2 + 1f;
            float startTangentWeight = t3 - 2f * t2 + t;
            float endTangentWeight = t3 - t2;
            float endWeight = -2f * t3 + 3f * t2;

            return startWeight * from.value
                + startTangentWeight * from.outTangent * span
                + endTangentWeight * to.inTangent * span
                + endWeight * to.value;
        }
    }
}
