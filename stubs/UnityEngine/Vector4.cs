// Stand-in for UnityEngine's Vector4 (Unity 6 engine API): only the members the game calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A 4D vector, here only a value holder (a Color converts to it). == is approximate, Equals
    /// exact, as in the engine.
    /// </summary>
    public struct Vector4 : IEquatable<Vector4>
    {
        public const float kEpsilon = 0.00001f;

        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);

        public static bool operator ==(Vector4 lhs, Vector4 rhs)
        {
            float diffX = lhs.x - rhs.x;
            float diffY = lhs.y - rhs.y;
            float diffZ = lhs.z - rhs.z;
            float diffW = lhs.w - rhs.w;
            return diffX * diffX + diffY * diffY + diffZ * diffZ + diffW * diffW < kEpsilon * kEpsilon;
        }

        public static bool operator !=(Vector4 lhs, Vector4 rhs)
        {
            return !(lhs == rhs);
        }

        public bool Equals(Vector4 other)
        {
            return x == other.x && y == other.y && z == other.z && w == other.w;
        }

        public override bool Equals(object other)
        {
            return other is Vector4 vector && Equals(vector);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        }

        /// <summary>"(x, y, z, w)" with two decimals, in the invariant culture.</summary>
        public override string ToString()
        {
            NumberFormatInfo provider = CultureInfo.InvariantCulture.NumberFormat;
            return "(" + x.ToString("F2", provider) + ", " + y.ToString("F2", provider) + ", "
                + z.ToString("F2", provider) + ", " + w.ToString("F2", provider) + ")";
        }
    }
}
