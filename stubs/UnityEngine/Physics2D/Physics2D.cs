// Stand-in for UnityEngine.Physics2D (Unity 6 engine API): the world queries (boxes against layer
// masks), the layer collision matrix and per-pair ignores. The step itself is StandIn.PhysicsWorld.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>The acceleration every Dynamic body gets each step, times its gravityScale.</summary>
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>The first collider on the mask that the box overlaps or touches (rotation ignored), or null.</summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            PhysicsBox box = PhysicsBox.FromCenter(point, size);
            return PhysicsWorld.FirstOverlap(PhysicsWorld.Filter.FromLayerMask(layerMask), b => b.Touches(box), all => all.Touches(box));
        }

        /// <summary>Fills <paramref name="results"/> (cleared first) with every collider the box overlaps; returns their count.</summary>
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            if (results == null)
                throw new ArgumentNullException(nameof(results));
            PhysicsBox box = PhysicsBox.FromCenter(point, size);
            results.Clear();
            PhysicsWorld.AllOverlaps(PhysicsWorld.Filter.From(contactFilter), b => b.Touches(box), all => all.Touches(box), results);
            return results.Count;
        }

        /// <summary>The first collider on the mask within <paramref name="radius"/> of the point, or null.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            return PhysicsWorld.FirstOverlap(
                PhysicsWorld.Filter.FromLayerMask(layerMask),
                b => b.TouchesCircle(point, radius),
                all => all.TouchesCircle(point, radius));
        }

        /// <summary>The nearest collider on the mask along the ray; a ray starting inside one hits it at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var box = new PhysicsBox(origin.x, origin.y, origin.x, origin.y);
            return PhysicsWorld.NearestCast(box, direction, distance, PhysicsWorld.Filter.FromLayerMask(layerMask));
        }

        /// <summary>The nearest collider on the mask met by the box swept along the direction (rotation ignored).</summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            return PhysicsWorld.NearestCast(PhysicsBox.FromCenter(origin, size), direction, distance, PhysicsWorld.Filter.FromLayerMask(layerMask));
        }

        /// <summary>The layers that <paramref name="layer"/> collides with, from the layer collision matrix.</summary>
        public static int GetLayerCollisionMask(int layer)
        {
            return PhysicsWorld.GetLayerCollisionMask(layer);
        }

        /// <summary>
        /// Host hook: sets one cell of the layer collision matrix (both ways), as the project's
        /// physics settings would. By default every layer collides with every layer.
        /// </summary>
        public static void SetLayerCollision(int layerA, int layerB, bool collide)
        {
            PhysicsWorld.SetLayerCollision(layerA, layerB, collide);
        }

        /// <summary>Stops (or restores) contacts between the two colliders.</summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            PhysicsWorld.IgnoreCollision(collider1, collider2, ignore);
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            return PhysicsWorld.GetIgnoreCollision(collider1, collider2);
        }

        /// <summary>
        /// The stand-in reads every transform when it is used, so queries always see current
        /// positions and there is nothing left to push to the physics world here.
        /// </summary>
        public static void SyncTransforms()
        {
        }
    }
}
