// Stand-in for UnityEngine's Gradient and its keys (Unity 6 engine API): only the members the game calls.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A colour key of a gradient: the colour (its alpha unused) at a time in 0..1.</summary>
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    /// <summary>An alpha key of a gradient: the alpha at a time in 0..1.</summary>
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>How a gradient goes from one key to the next.</summary>
    public enum GradientMode
    {
        /// <summary>Linear blend between neighbouring keys.</summary>
        Blend = 0,

        /// <summary>No blend: each key's value holds from the previous key up to its own time.</summary>
        Fixed = 1
    }

    /// <summary>
    /// Colour over 0..1 from colour keys and, separately, alpha keys, each kept sorted by time.
    /// Before the first key and after the last the end keys' values hold. A new gradient is
    /// opaque white, as in the engine.
    /// </summary>
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        public Gradient()
        {
            m_ColorKeys = new[]
            {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(Color.white, 1f)
            };
            m_AlphaKeys = new[]
            {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(1f, 1f)
            };
        }

        public GradientMode mode { get; set; } = GradientMode.Blend;

        /// <summary>A copy of the colour keys, sorted by time.</summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = (value ?? Array.Empty<GradientColorKey>()).OrderBy(key => key.time).ToArray();
        }

        /// <summary>A copy of the alpha keys, sorted by time.</summary>
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = (value ?? Array.Empty<GradientAlphaKey>()).OrderBy(key => key.time).ToArray();
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>The colour at time: RGB from the colour keys, alpha from the alpha keys.</summary>
        public Color Evaluate(float time)
        {
            Color result = Color.white;

            int colorIndex = FindSegment(m_ColorKeys.Length, i => m_ColorKeys[i].time, time, out float colorT);
            if (colorIndex >= 0)
            {
                Color from = m_ColorKeys[colorIndex].color;
                Color to = m_ColorKeys[Math.Min(colorIndex + 1, m_ColorKeys.Length - 1)].color;
                result.r = from.r + (to.r - from.r) * colorT;
                result.g = from.g + (to.g - from.g) * colorT;
                result.b = from.b + (to.b - from.b) * colorT;
            }

            int alphaIndex = FindSegment(m_AlphaKeys.Length, i => m_AlphaKeys[i].time, time, out float alphaT);
            if (alphaIndex >= 0)
            {
                float from = m_AlphaKeys[alphaIndex].alpha;
                float to = m_AlphaKeys[Math.Min(alphaIndex + 1, m_AlphaKeys.Length - 1)].alpha;
                result.a = from + (to - from) * alphaT;
            }

            return result;
        }

        /// <summary>
        /// Finds the key the value at time starts from and how far (0..1) towards the next key it
        /// is; -1 when there are no keys. In Fixed mode the fraction is 0 or 1 (the next key's value
        /// holds up to its time).
        /// </summary>
        private int FindSegment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (count == 0)
            {
                return -1;
            }

            if (time <= timeOf(0))
            {
                return 0;
            }

            if (time >= timeOf(count - 1))
            {
                return count - 1;
            }

            int index = 0;
            while (index < count - 2 && time >= timeOf(index + 1))
            {
                index++;
            }

            float start = timeOf(index);
            float end = timeOf(index + 1);
            if (mode == GradientMode.Fixed)
            {
                t = time > start ? 1f : 0f;
            }
            else
            {
                t = end > start ? (time - start) / (end - start) : 1f;
            }

            return index;
        }
    }
}
