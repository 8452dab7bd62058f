// Stand-in for the Unity 6 2D physics world: the live colliders and bodies, the fixed step (gravity,
// velocity, stops against solid boxes and one-way platforms), trigger enter/exit messages and the query back end.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static class PhysicsWorld
    {
        /// <summary>The engine's default for Physics2D.queriesHitTriggers: layer-mask queries return triggers too.</summary>
        private const bool QueriesHitTriggers = true;

        private const int LayerCount = 32;

        private static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        private static readonly int[] s_LayerCollisionMasks = CreateLayerCollisionMasks();

        /// <summary>Trigger pairs overlapping after the last step, keyed by the pair's instance ids.</summary>
        private static Dictionary<long, (Collider2D a, Collider2D b)> s_TriggerPairs = new Dictionary<long, (Collider2D, Collider2D)>();

        /// <summary>A collider taking part in a step, with the body it belongs to (null when static).</summary>
        private readonly struct Entry
        {
            public readonly Collider2D Collider;
            public readonly Rigidbody2D Body;

            public Entry(Collider2D collider, Rigidbody2D body)
            {
                Collider = collider;
                Body = body;
            }

            /// <summary>A body that moves (Dynamic or Kinematic): only pairs with one produce triggers.</summary>
            public bool HasMovingBody => Body != null && Body.bodyType != RigidbodyType2D.Static;
        }

        /// <summary>What a query returns: the layers on the mask, and triggers only when asked.</summary>
        internal readonly struct Filter
        {
            public readonly int LayerMask;
            public readonly bool UseTriggers;

            private Filter(int layerMask, bool useTriggers)
            {
                LayerMask = layerMask;
                UseTriggers = useTriggers;
            }

            public static Filter FromLayerMask(int layerMask) => new Filter(layerMask, QueriesHitTriggers);

            public static Filter From(ContactFilter2D filter) => new Filter(filter.useLayerMask ? filter.layerMask.value : ~0, filter.useTriggers);

            public bool Accepts(Collider2D collider)
            {
                return (LayerMask & (1 << collider.gameObject.layer)) != 0 && (UseTriggers || !collider.isTrigger);
            }
        }

        internal static void Register(Collider2D collider)
        {
            if (collider.Registered)
                return;
            collider.Registered = true;
            s_Colliders.Add(collider);
        }

        internal static void Unregister(Collider2D collider)
        {
            if (!collider.Registered)
                return;
            collider.Registered = false;
            s_Colliders.Remove(collider);
        }

        /// <summary>Drops a destroyed collider from the registry and from every ignore pair.</summary>
        internal static void Forget(Collider2D collider)
        {
            Unregister(collider);
            if (collider.IgnoredColliders == null)
                return;
            foreach (Collider2D other in collider.IgnoredColliders)
                other.IgnoredColliders?.Remove(collider);
            collider.IgnoredColliders = null;
        }

        internal static void Register(Rigidbody2D body)
        {
            if (body.Registered)
                return;
            body.Registered = true;
            s_Bodies.Add(body);
        }

        internal static void Unregister(Rigidbody2D body)
        {
            if (!body.Registered)
                return;
            body.Registered = false;
            s_Bodies.Remove(body);
        }

        /// <summary>Enabled, on a live object and not on a body whose simulation is off.</summary>
        internal static bool IsActive(Collider2D collider)
        {
            return IsActive(collider, out _);
        }

        private static bool IsActive(Collider2D collider, out Rigidbody2D body)
        {
            body = null;
            if (ReferenceEquals(collider, null) || collider.IsDestroyed || !collider.EnabledState || !collider.gameObject.IsLive)
                return false;
            body = collider.attachedRigidbody;
            return body == null || body.simulated;
        }

        // ----- layer matrix and ignores -----

        internal static int GetLayerCollisionMask(int layer)
        {
            return layer >= 0 && layer < LayerCount ? s_LayerCollisionMasks[layer] : 0;
        }

        internal static void SetLayerCollision(int layerA, int layerB, bool collide)
        {
            if (layerA < 0 || layerA >= LayerCount || layerB < 0 || layerB >= LayerCount)
                throw new ArgumentOutOfRangeException(nameof(layerA), "Layers must be between 0 and 31.");
            SetBit(ref s_LayerCollisionMasks[layerA], layerB, collide);
            SetBit(ref s_LayerCollisionMasks[layerB], layerA, collide);
        }

        private static void SetBit(ref int mask, int bit, bool value)
        {
            mask = value ? mask | (1 << bit) : mask & ~(1 << bit);
        }

        internal static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null)
                throw new ArgumentNullException(collider1 == null ? nameof(collider1) : nameof(collider2));
            if (ignore)
            {
                (collider1.IgnoredColliders ??= NewColliderSet()).Add(collider2);
                (collider2.IgnoredColliders ??= NewColliderSet()).Add(collider1);
            }
            else
            {
                collider1.IgnoredColliders?.Remove(collider2);
                collider2.IgnoredColliders?.Remove(collider1);
            }
        }

        internal static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            return !ReferenceEquals(collider1, null) && collider1.IgnoredColliders != null
                && collider1.IgnoredColliders.Contains(collider2);
        }

        private static HashSet<Collider2D> NewColliderSet()
        {
            return new HashSet<Collider2D>(ReferenceEqualityComparer.Instance);
        }

        /// <summary>
        /// Whether two colliders make contact: their layers collide in the matrix, neither excludes
        /// the other's layer, and the pair is not ignored.
        /// </summary>
        private static bool CanContact(Collider2D a, Collider2D b)
        {
            int layerA = a.gameObject.layer;
            int layerB = b.gameObject.layer;
            return (GetLayerCollisionMask(layerA) & (1 << layerB)) != 0
                && (a.excludeLayers.value & (1 << layerB)) == 0
                && (b.excludeLayers.value & (1 << layerA)) == 0
                && !GetIgnoreCollision(a, b);
        }

        private static int[] CreateLayerCollisionMasks()
        {
            var masks = new int[LayerCount];
            for (int i = 0; i < LayerCount; i++)
                masks[i] = ~0;
            return masks;
        }

        // ----- queries -----

        /// <summary>The active colliders the filter accepts, in registration order.</summary>
        private static List<Collider2D> Candidates(Filter filter)
        {
            var list = new List<Collider2D>();
            foreach (Collider2D collider in s_Colliders)
            {
                if (IsActive(collider) && filter.Accepts(collider))
                    list.Add(collider);
            }
            return list;
        }

        private static bool Overlaps(Collider2D collider, Func<PhysicsBox, bool> test, Func<PhysicsBox, bool> boundsTest)
        {
            PhysicsBox[] boxes = collider.GetWorldBoxes(out PhysicsBox all);
            if (boxes.Length == 0 || !boundsTest(all))
                return false;
            foreach (PhysicsBox box in boxes)
            {
                if (test(box))
                    return true;
            }
            return false;
        }

        internal static Collider2D FirstOverlap(Filter filter, Func<PhysicsBox, bool> test, Func<PhysicsBox, bool> boundsTest)
        {
            foreach (Collider2D collider in Candidates(filter))
            {
                if (Overlaps(collider, test, boundsTest))
                    return collider;
            }
            return null;
        }

        internal static void AllOverlaps(Filter filter, Func<PhysicsBox, bool> test, Func<PhysicsBox, bool> boundsTest, List<Collider2D> results)
        {
            foreach (Collider2D collider in Candidates(filter))
            {
                if (Overlaps(collider, test, boundsTest))
                    results.Add(collider);
            }
        }

        /// <summary>The nearest hit of a box (or a point, for a ray) swept along the direction.</summary>
        internal static RaycastHit2D NearestCast(PhysicsBox shape, Vector2 direction, float distance, Filter filter)
        {
            var hits = new List<RaycastHit2D>();
            Cast(new[] { shape }, shape, direction, distance, filter, null, null, hits);
            return hits.Count > 0 ? hits[0] : default;
        }

        /// <summary>Sweeps a collider's shapes; colliders of its own body (or itself, when it has none) are skipped.</summary>
        internal static void CastCollider(Collider2D collider, Vector2 direction, float distance, Filter filter, List<RaycastHit2D> hits)
        {
            PhysicsBox[] shapes = collider.GetWorldBoxes(out PhysicsBox all);
            if (shapes.Length == 0)
                return;
            Cast(shapes, all, direction, distance, filter, collider, collider.attachedRigidbody, hits);
        }

        /// <summary>
        /// Sweeps the shapes along the direction for up to the distance; adds one hit per collider
        /// met (its nearest), sorted by distance.
        /// </summary>
        private static void Cast(PhysicsBox[] shapes, PhysicsBox shapesBounds, Vector2 direction, float distance, Filter filter,
            Collider2D skipCollider, Rigidbody2D skipBody, List<RaycastHit2D> hits)
        {
            if (float.IsNaN(distance) || distance < 0f)
                distance = 0f;
            Vector2 unit = direction.sqrMagnitude > 1e-12f ? direction.normalized : Vector2.zero;
            float reach = float.IsPositiveInfinity(distance) ? 1e6f : distance;
            PhysicsBox sweptBounds = shapesBounds.Swept(unit * reach).Inflate(PhysicsGeometry.Skin);

            foreach (Collider2D collider in Candidates(filter))
            {
                if (ReferenceEquals(collider, skipCollider))
                    continue;
                if (skipBody != null && collider.attachedRigidbody == skipBody)
                    continue;
                PhysicsBox[] targets = collider.GetWorldBoxes(out PhysicsBox targetBounds);
                if (targets.Length == 0 || !sweptBounds.Touches(targetBounds))
                    continue;

                bool found = false;
                SweepHit best = default;
                foreach (PhysicsBox shape in shapes)
                {
                    PhysicsBox shapeSwept = shape.Swept(unit * reach).Inflate(PhysicsGeometry.Skin);
                    foreach (PhysicsBox target in targets)
                    {
                        if (!shapeSwept.Touches(target))
                            continue;
                        if (PhysicsGeometry.Sweep(shape, unit, distance, target, out SweepHit hit) && (!found || hit.Distance < best.Distance))
                        {
                            best = hit;
                            found = true;
                        }
                    }
                }

                if (found)
                {
                    float fraction = float.IsPositiveInfinity(distance) || distance <= 0f ? 0f : best.Distance / distance;
                    hits.Add(new RaycastHit2D(collider, best.Point, best.Normal, best.Distance, fraction));
                }
            }

            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
        }

        // ----- the step -----

        /// <summary>
        /// One fixed step: each simulated Dynamic body gains gravity and moves by its velocity, x
        /// then y, stopping at the first solid box it would enter (that velocity component becomes
        /// 0); Kinematic bodies move freely; then trigger pairs send their enter and exit messages.
        /// </summary>
        internal static void Step(float deltaTime)
        {
            List<Entry> entries = Snapshot();

            foreach (Rigidbody2D body in s_Bodies.ToArray())
            {
                if (body.IsDestroyed || !body.Registered || !body.simulated || !body.gameObject.IsLive)
                    continue;
                switch (body.bodyType)
                {
                    case RigidbodyType2D.Dynamic:
                        body.linearVelocity += Physics2D.gravity * (body.gravityScale * deltaTime);
                        MoveDynamic(body, entries, deltaTime);
                        break;
                    case RigidbodyType2D.Kinematic:
                        Translate(body, body.linearVelocity * deltaTime);
                        break;
                }
            }

            UpdateTriggers(entries);
        }

        private static List<Entry> Snapshot()
        {
            var entries = new List<Entry>();
            foreach (Collider2D collider in s_Colliders.ToArray())
            {
                if (collider.IsDestroyed)
                {
                    Unregister(collider);
                    continue;
                }
                if (IsActive(collider, out Rigidbody2D body))
                    entries.Add(new Entry(collider, body));
            }
            return entries;
        }

        private static void Translate(Rigidbody2D body, Vector2 delta)
        {
            if (delta.x == 0f && delta.y == 0f)
                return;
            Transform transform = body.transform;
            Vector3 position = transform.position;
            transform.position = new Vector3(position.x + delta.x, position.y + delta.y, position.z);
        }

        private static void MoveDynamic(Rigidbody2D body, List<Entry> entries, float deltaTime)
        {
            var movers = new List<Collider2D>();
            var obstacles = new List<Collider2D>();
            foreach (Entry entry in entries)
            {
                if (entry.Collider.isTrigger || entry.Collider.IsDestroyed)
                    continue;
                if (entry.Body == body)
                    movers.Add(entry.Collider);
                else
                    obstacles.Add(entry.Collider);
            }

            Vector2 velocity = body.linearVelocity;
            for (int axis = 0; axis < 2; axis++)
            {
                float amount = (axis == 0 ? velocity.x : velocity.y) * deltaTime;
                if (amount == 0f)
                    continue;
                Vector2 unit = axis == 0 ? new Vector2(Math.Sign(amount), 0f) : new Vector2(0f, Math.Sign(amount));
                float allowed = AllowedDistance(movers, obstacles, unit, Math.Abs(amount));
                Translate(body, unit * allowed);
                if (allowed < Math.Abs(amount))
                {
                    if (axis == 0)
                        velocity.x = 0f;
                    else
                        velocity.y = 0f;
                }
            }
            body.linearVelocity = velocity;
        }

        /// <summary>
        /// How far the movers can go along the unit axis before one of them meets a solid box it
        /// makes contact with. Boxes a mover is already inside do not hold it back, so a body can
        /// leave a platform it was let into; one-way boxes hold back only a fall onto their top.
        /// </summary>
        private static float AllowedDistance(List<Collider2D> movers, List<Collider2D> obstacles, Vector2 unit, float distance)
        {
            float allowed = distance;
            foreach (Collider2D mover in movers)
            {
                PhysicsBox[] shapes = mover.GetWorldBoxes(out PhysicsBox moverBounds);
                if (shapes.Length == 0)
                    continue;
                PhysicsBox sweptBounds = moverBounds.Swept(unit * allowed).Inflate(PhysicsGeometry.Skin);
                foreach (Collider2D obstacle in obstacles)
                {
                    if (!CanContact(mover, obstacle))
                        continue;
                    bool oneWay = IsOneWay(obstacle);
                    if (oneWay && unit.y >= 0f)
                        continue;
                    PhysicsBox[] targets = obstacle.GetWorldBoxes(out PhysicsBox targetBounds);
                    if (targets.Length == 0 || !sweptBounds.Touches(targetBounds))
                        continue;
                    foreach (PhysicsBox shape in shapes)
                    {
                        PhysicsBox shapeSwept = shape.Swept(unit * allowed).Inflate(PhysicsGeometry.Skin);
                        foreach (PhysicsBox target in targets)
                        {
                            if (!shapeSwept.Touches(target))
                                continue;
                            if (oneWay && (shape.MinY < target.MaxY - PhysicsGeometry.Skin || IsTopCovered(targets, target, shape)))
                                continue;
                            if (PhysicsGeometry.Sweep(shape, unit, allowed, target, out SweepHit hit)
                                && !hit.StartedInside && hit.Distance < allowed)
                            {
                                allowed = hit.Distance;
                            }
                        }
                    }
                }
            }
            return allowed;
        }

        /// <summary>
        /// A collider used by an enabled one-way PlatformEffector2D on its object: it stops a body
        /// only moving down onto its top surface (a box top no box of it covers), from at or above
        /// that top; bodies pass it going up or sideways, or from inside. Queries still treat it as
        /// plain boxes.
        /// </summary>
        private static bool IsOneWay(Collider2D collider)
        {
            if (!collider.usedByEffector)
                return false;
            PlatformEffector2D effector = collider.GetComponent<PlatformEffector2D>();
            return effector != null && effector.isActiveAndEnabled && effector.useOneWay;
        }

        /// <summary>
        /// Whether another box of the same one-way collider sits right on top of the target box
        /// over the mover's width (a ladder cell under another): that face is inside the collider,
        /// not its top surface, so a body already inside the collider keeps falling past it.
        /// </summary>
        private static bool IsTopCovered(PhysicsBox[] boxes, PhysicsBox target, PhysicsBox mover)
        {
            float minX = Math.Max(target.MinX, mover.MinX);
            float maxX = Math.Min(target.MaxX, mover.MaxX);
            foreach (PhysicsBox box in boxes)
            {
                if (Math.Abs(box.MinY - target.MaxY) <= PhysicsGeometry.Skin && box.MaxY > target.MaxY + PhysicsGeometry.Skin
                    && box.MinX <= minX + PhysicsGeometry.Skin && box.MaxX >= maxX - PhysicsGeometry.Skin)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds every overlapping pair with a trigger in it and a moving body on at least one side,
        /// then sends OnTriggerExit2D for pairs that ended (moved apart, disabled or destroyed) and
        /// OnTriggerEnter2D for new ones, to both sides.
        /// </summary>
        private static void UpdateTriggers(List<Entry> entries)
        {
            var current = new Dictionary<long, (Collider2D a, Collider2D b)>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry trigger = entries[i];
                if (!trigger.Collider.isTrigger || trigger.Collider.IsDestroyed)
                    continue;
                PhysicsBox[] triggerBoxes = trigger.Collider.GetWorldBoxes(out PhysicsBox triggerBounds);
                if (triggerBoxes.Length == 0)
                    continue;
                for (int j = 0; j < entries.Count; j++)
                {
                    Entry other = entries[j];
                    if (i == j || (other.Collider.isTrigger && j < i) || other.Collider.IsDestroyed)
                        continue;
                    if (!trigger.HasMovingBody && !other.HasMovingBody)
                        continue;
                    if (trigger.Body != null && trigger.Body == other.Body)
                        continue;
                    if (!CanContact(trigger.Collider, other.Collider))
                        continue;
                    PhysicsBox[] otherBoxes = other.Collider.GetWorldBoxes(out PhysicsBox otherBounds);
                    if (otherBoxes.Length == 0 || !triggerBounds.Touches(otherBounds) || !AnyTouch(triggerBoxes, otherBoxes))
                        continue;
                    current[PairKey(trigger.Collider, other.Collider)] = (trigger.Collider, other.Collider);
                }
            }

            Dictionary<long, (Collider2D a, Collider2D b)> previous = s_TriggerPairs;
            s_TriggerPairs = current;

            foreach (KeyValuePair<long, (Collider2D a, Collider2D b)> pair in previous)
            {
                if (!current.ContainsKey(pair.Key))
                    SendPair("OnTriggerExit2D", pair.Value.a, pair.Value.b);
            }
            foreach (KeyValuePair<long, (Collider2D a, Collider2D b)> pair in current)
            {
                if (!previous.ContainsKey(pair.Key))
                    SendPair("OnTriggerEnter2D", pair.Value.a, pair.Value.b);
            }
        }

        private static bool AnyTouch(PhysicsBox[] first, PhysicsBox[] second)
        {
            foreach (PhysicsBox a in first)
            {
                foreach (PhysicsBox b in second)
                {
                    if (a.Touches(b))
                        return true;
                }
            }
            return false;
        }

        private static long PairKey(Collider2D a, Collider2D b)
        {
            int idA = a.GetInstanceID();
            int idB = b.GetInstanceID();
            int low = Math.Min(idA, idB);
            int high = Math.Max(idA, idB);
            return ((long)low << 32) | (uint)high;
        }

        /// <summary>Each side gets the message with the other collider, on its own object and on its body's object.</summary>
        private static void SendPair(string message, Collider2D a, Collider2D b)
        {
            Send(message, a, b);
            Send(message, b, a);
        }

        private static void Send(string message, Collider2D receiver, Collider2D other)
        {
            GameObject target = receiver.gameObject;
            if (target == null)
                return;
            Engine.SendMessage(target, message, other);
            Rigidbody2D body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != target)
                Engine.SendMessage(body.gameObject, message, other);
        }
    }
}
