// Stand-in for UnityEngine.Collider2D (Unity 6 engine API): a set of axis-aligned boxes in world
// space (transform position and lossyScale; rotation ignored) that the queries and the step test.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        private bool m_IsTrigger;
        private Vector2 m_Offset;
        private LayerMask m_ExcludeLayers;
        private bool m_UsedByEffector;

        /// <summary>Bumped whenever the shapes change, so the cached world boxes are rebuilt.</summary>
        [NonSerialized] internal int ShapeVersion;
        [NonSerialized] internal bool Registered;
        /// <summary>Colliders this one was told to ignore with Physics2D.IgnoreCollision.</summary>
        [NonSerialized] internal HashSet<Collider2D> IgnoredColliders;

        [NonSerialized] private PhysicsBox[] m_WorldBoxes = Array.Empty<PhysicsBox>();
        [NonSerialized] private PhysicsBox m_WorldBounds;
        [NonSerialized] private bool m_HasWorldBoxes;
        [NonSerialized] private int m_CachedVersion = -1;
        [NonSerialized] private Vector3 m_CachedPosition;
        [NonSerialized] private Vector3 m_CachedScale;
        [NonSerialized] private Vector2 m_CachedOffset;

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        public Vector2 offset
        {
            get => m_Offset;
            set => m_Offset = value;
        }

        /// <summary>Layers this collider makes no contacts with, on top of the layer collision matrix.</summary>
        public LayerMask excludeLayers
        {
            get => m_ExcludeLayers;
            set => m_ExcludeLayers = value;
        }

        /// <summary>
        /// Whether an effector on this object shapes the contacts: with an enabled
        /// PlatformEffector2D the collider is one-way in the simulation (queries still see a box).
        /// </summary>
        public bool usedByEffector
        {
            get => m_UsedByEffector;
            set => m_UsedByEffector = value;
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent; null for a static collider.</summary>
        public Rigidbody2D attachedRigidbody => gameObject != null ? gameObject.GetComponentInParent<Rigidbody2D>() : null;

        /// <summary>The world box around all of this collider's shapes.</summary>
        public Bounds bounds
        {
            get
            {
                float z = transform.position.z;
                return GetWorldBoxes(out PhysicsBox all).Length == 0
                    ? new Bounds(new Vector3(transform.position.x, transform.position.y, z), Vector3.zero)
                    : all.ToBounds(z);
            }
        }

        /// <summary>Whether the point lies in one of the shapes; false while the collider takes no part in physics.</summary>
        public bool OverlapPoint(Vector2 point)
        {
            if (!PhysicsWorld.IsActive(this))
                return false;
            PhysicsBox[] boxes = GetWorldBoxes(out PhysicsBox all);
            if (!all.Contains(point))
                return false;
            foreach (PhysicsBox box in boxes)
            {
                if (box.Contains(point))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sweeps this collider's shapes along <paramref name="direction"/> and fills
        /// <paramref name="results"/> with the colliders hit, nearest first; colliders on the same
        /// Rigidbody2D are skipped. Layers and triggers follow the filter only (excludeLayers and
        /// IgnoreCollision govern contacts, not queries).
        /// </summary>
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            if (results == null)
                throw new ArgumentNullException(nameof(results));
            if (!PhysicsWorld.IsActive(this))
                return 0;
            var hits = new List<RaycastHit2D>();
            PhysicsWorld.CastCollider(this, direction, distance, PhysicsWorld.Filter.From(contactFilter), hits);
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = hits[i];
            return count;
        }

        /// <summary>The shapes in collider space (before offset and transform).</summary>
        internal virtual int LocalBoxCount => 0;

        internal virtual PhysicsBox GetLocalBox(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>This collider's shapes as world boxes, cached until the transform, offset or shapes change.</summary>
        internal PhysicsBox[] GetWorldBoxes(out PhysicsBox worldBounds)
        {
            Transform t = transform;
            Vector3 position = t.position;
            Vector3 scale = t.lossyScale;
            if (!m_HasWorldBoxes || m_CachedVersion != ShapeVersion || !m_CachedPosition.Equals(position)
                || !m_CachedScale.Equals(scale) || !m_CachedOffset.Equals(m_Offset))
            {
                int count = LocalBoxCount;
                if (m_WorldBoxes.Length != count)
                    m_WorldBoxes = new PhysicsBox[count];
                PhysicsBox all = default;
                for (int i = 0; i < count; i++)
                {
                    PhysicsBox box = GetLocalBox(i).ToWorld(m_Offset, position, scale);
                    m_WorldBoxes[i] = box;
                    all = i == 0 ? box : all.Union(box);
                }
                m_WorldBounds = all;
                m_HasWorldBoxes = true;
                m_CachedVersion = ShapeVersion;
                m_CachedPosition = position;
                m_CachedScale = scale;
                m_CachedOffset = m_Offset;
            }
            worldBounds = m_WorldBounds;
            return m_WorldBoxes;
        }

        /// <summary>For a collider whose shapes follow another component (a tilemap's cells) while enabled.</summary>
        internal virtual void OnColliderEnabled()
        {
        }

        internal virtual void OnColliderDisabled()
        {
        }

        private void OnEnable()
        {
            PhysicsWorld.Register(this);
            OnColliderEnabled();
        }

        private void OnDisable()
        {
            PhysicsWorld.Unregister(this);
            OnColliderDisabled();
        }

        private void OnDestroy()
        {
            PhysicsWorld.Forget(this);
        }
    }
}
