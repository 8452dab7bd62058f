// Stand-in for the Unity 6 2D physics geometry: every shape is an axis-aligned box, and the
// overlap and sweep tests the queries and the simulation share.
using System;
using UnityEngine;

namespace StandIn
{
    /// <summary>An axis-aligned box; a box of zero width or height stands for an edge.</summary>
    [Serializable]
    internal struct PhysicsBox
    {
        public float MinX;
        public float MinY;
        public float MaxX;
        public float MaxY;

        public PhysicsBox(float minX, float minY, float maxX, float maxY)
        {
            MinX = Math.Min(minX, maxX);
            MinY = Math.Min(minY, maxY);
            MaxX = Math.Max(minX, maxX);
            MaxY = Math.Max(minY, maxY);
        }

        public static PhysicsBox FromCenter(Vector2 center, Vector2 size)
        {
            float halfX = Math.Abs(size.x) * 0.5f;
            float halfY = Math.Abs(size.y) * 0.5f;
            return new PhysicsBox(center.x - halfX, center.y - halfY, center.x + halfX, center.y + halfY);
        }

        public Vector2 Center => new Vector2((MinX + MaxX) * 0.5f, (MinY + MaxY) * 0.5f);

        public PhysicsBox Union(PhysicsBox other)
        {
            return new PhysicsBox(
                Math.Min(MinX, other.MinX),
                Math.Min(MinY, other.MinY),
                Math.Max(MaxX, other.MaxX),
                Math.Max(MaxY, other.MaxY));
        }

        public PhysicsBox Inflate(float amount)
        {
            return new PhysicsBox(MinX - amount, MinY - amount, MaxX + amount, MaxY + amount);
        }

        public PhysicsBox Offset(Vector2 delta)
        {
            return new PhysicsBox(MinX + delta.x, MinY + delta.y, MaxX + delta.x, MaxY + delta.y);
        }

        /// <summary>The box grown to hold its whole sweep along <paramref name="delta"/>.</summary>
        public PhysicsBox Swept(Vector2 delta)
        {
            return Union(Offset(delta));
        }

        /// <summary>Maps a box of collider space into world space: offset, then scale, then position; rotation is ignored.</summary>
        public PhysicsBox ToWorld(Vector2 offset, Vector3 position, Vector3 scale)
        {
            return new PhysicsBox(
                position.x + (MinX + offset.x) * scale.x,
                position.y + (MinY + offset.y) * scale.y,
                position.x + (MaxX + offset.x) * scale.x,
                position.y + (MaxY + offset.y) * scale.y);
        }

        /// <summary>Overlap or touch: what the overlap queries and the triggers count.</summary>
        public bool Touches(PhysicsBox other)
        {
            return MinX <= other.MaxX && other.MinX <= MaxX && MinY <= other.MaxY && other.MinY <= MaxY;
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= MinX && point.x <= MaxX && point.y >= MinY && point.y <= MaxY;
        }

        public bool TouchesCircle(Vector2 center, float radius)
        {
            float closestX = Math.Clamp(center.x, MinX, MaxX);
            float closestY = Math.Clamp(center.y, MinY, MaxY);
            float dx = center.x - closestX;
            float dy = center.y - closestY;
            return dx * dx + dy * dy <= radius * radius;
        }

        public Bounds ToBounds(float z)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(new Vector3(MinX, MinY, z), new Vector3(MaxX, MaxY, z));
            return bounds;
        }
    }

    /// <summary>The result of sweeping one box against another.</summary>
    internal struct SweepHit
    {
        public float Distance;
        public Vector2 Normal;
        public Vector2 Point;
        /// <summary>The boxes already overlapped where the sweep began.</summary>
        public bool StartedInside;
    }

    internal static class PhysicsGeometry
    {
        /// <summary>
        /// Contact tolerance: faces closer than this count as touching, not overlapping, so a body
        /// resting on a floor (or beside a wall) is not caught by that floor when it moves along it.
        /// </summary>
        internal const float Skin = 1e-4f;

        /// <summary>
        /// Whether the ranges of a moving or query box <paramref name="a"/> and a world box
        /// <paramref name="b"/> overlap on an axis that the motion does not change. A thin query
        /// (a ray) counts its touches, so it cannot slip between two neighbouring cells; a thick
        /// one needs more than the skin of overlap, so a floor or wall it merely touches does not
        /// count; a thin world shape (an edge) counts only when it lies inside the query range.
        /// </summary>
        internal static bool RangesOverlap(float aMin, float aMax, float bMin, float bMax)
        {
            bool aThin = aMax - aMin <= Skin;
            bool bThin = bMax - bMin <= Skin;
            if (aThin)
                return aMax >= bMin - 1e-6f && aMin <= bMax + 1e-6f;
            if (bThin)
                return bMax > aMin + Skin && bMin < aMax - Skin;
            return Math.Min(aMax, bMax) - Math.Max(aMin, bMin) > Skin;
        }

        /// <summary>
        /// Sweeps box <paramref name="a"/> along the unit <paramref name="direction"/> for up to
        /// <paramref name="maxDistance"/> against box <paramref name="b"/>. A box already inside
        /// <paramref name="b"/> hits at distance 0 with the normal against the direction (as the
        /// engine reports a cast that starts inside a collider).
        /// </summary>
        internal static bool Sweep(PhysicsBox a, Vector2 direction, float maxDistance, PhysicsBox b, out SweepHit hit)
        {
            hit = default;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;

            for (int axis = 0; axis < 2; axis++)
            {
                float d = axis == 0 ? direction.x : direction.y;
                float aMin = axis == 0 ? a.MinX : a.MinY;
                float aMax = axis == 0 ? a.MaxX : a.MaxY;
                float bMin = axis == 0 ? b.MinX : b.MinY;
                float bMax = axis == 0 ? b.MaxX : b.MaxY;

                if (Math.Abs(d) < 1e-9f)
                {
                    if (!RangesOverlap(aMin, aMax, bMin, bMax))
                        return false;
                    continue;
                }

                float axisEnter = d > 0f ? (bMin - aMax) / d : (bMax - aMin) / d;
                float axisExit = d > 0f ? (bMax - aMin) / d : (bMin - aMax) / d;
                if (axisEnter > enter)
                {
                    enter = axisEnter;
                    enterAxis = axis;
                }
                exit = Math.Min(exit, axisExit);
            }

            if (enterAxis < 0)
            {
                // No motion: only a start overlap can be reported.
                hit.StartedInside = true;
                hit.Normal = -direction;
                hit.Point = ClosestPoint(a, b);
                return true;
            }

            if (enter > exit + 1e-6f || enter > maxDistance)
                return false;

            if (enter < -Skin)
            {
                // Already past the entry on every moving axis: inside, unless moving away.
                if (exit <= Skin)
                    return false;
                hit.StartedInside = true;
                hit.Distance = 0f;
                hit.Normal = -direction;
                hit.Point = ClosestPoint(a, b);
                return true;
            }

            hit.Distance = Math.Max(0f, enter);
            float enterDirection = enterAxis == 0 ? direction.x : direction.y;
            hit.Normal = enterAxis == 0
                ? new Vector2(-Math.Sign(enterDirection), 0f)
                : new Vector2(0f, -Math.Sign(enterDirection));
            PhysicsBox moved = a.Offset(direction * hit.Distance);
            if (enterAxis == 0)
            {
                float x = enterDirection > 0f ? b.MinX : b.MaxX;
                hit.Point = new Vector2(x, Middle(moved.MinY, moved.MaxY, b.MinY, b.MaxY));
            }
            else
            {
                float y = enterDirection > 0f ? b.MinY : b.MaxY;
                hit.Point = new Vector2(Middle(moved.MinX, moved.MaxX, b.MinX, b.MaxX), y);
            }
            return true;
        }

        /// <summary>The middle of the shared part of two ranges (or of the first when they share none).</summary>
        static float Middle(float aMin, float aMax, float bMin, float bMax)
        {
            float lo = Math.Max(aMin, bMin);
            float hi = Math.Min(aMax, bMax);
            return lo <= hi ? (lo + hi) * 0.5f : (aMin + aMax) * 0.5f;
        }

        /// <summary>The middle of the part two overlapping boxes share: where a cast that starts inside touches.</summary>
        static Vector2 ClosestPoint(PhysicsBox a, PhysicsBox b)
            => new Vector2(Middle(a.MinX, a.MaxX, b.MinX, b.MaxX), Middle(a.MinY, a.MaxY, b.MinY, b.MaxY));
    }
}
