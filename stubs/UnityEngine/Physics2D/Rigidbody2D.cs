// Stand-in for UnityEngine.Rigidbody2D (Unity 6 engine API): a body the fixed step moves by its
// velocity (and gravity, when Dynamic), stopping against solid boxes; its colliders move with it.
using System;
using StandIn;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    /// <summary>Only the mode the game uses: an instant change of velocity by force / mass.</summary>
    public enum ForceMode2D
    {
        Impulse = 1
    }

    public sealed class Rigidbody2D : Component
    {
        private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        private float m_GravityScale = 1f;
        private bool m_Simulated = true;
        /// <summary>The engine's default mass; the game never changes it.</summary>
        private const float Mass = 1f;

        [NonSerialized] private Vector2 m_LinearVelocity;
        [NonSerialized] internal bool Registered;

        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set
            {
                m_BodyType = value;
                if (value == RigidbodyType2D.Static)
                    m_LinearVelocity = Vector2.zero;
            }
        }

        /// <summary>When false the body and its colliders take no part in physics (steps and queries).</summary>
        public bool simulated
        {
            get => m_Simulated;
            set => m_Simulated = value;
        }

        public float gravityScale
        {
            get => m_GravityScale;
            set => m_GravityScale = value;
        }

        public Vector2 linearVelocity
        {
            get => m_LinearVelocity;
            set
            {
                if (m_BodyType != RigidbodyType2D.Static)
                    m_LinearVelocity = value;
            }
        }

        public float linearVelocityX
        {
            get => m_LinearVelocity.x;
            set => linearVelocity = new Vector2(value, m_LinearVelocity.y);
        }

        public float linearVelocityY
        {
            get => m_LinearVelocity.y;
            set => linearVelocity = new Vector2(m_LinearVelocity.x, value);
        }

        /// <summary>The body's position: its transform's x and y (z is kept when set).</summary>
        public Vector2 position
        {
            get => transform.position;
            set
            {
                Vector3 current = transform.position;
                transform.position = new Vector3(value.x, value.y, current.z);
            }
        }

        /// <summary>Adds force / mass to the velocity of a Dynamic body.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic)
                return;
            m_LinearVelocity += force / Mass;
        }

        /// <summary>Bodies never sleep in the stand-in: every simulated body moves each step, so there is nothing to wake.</summary>
        public void WakeUp()
        {
        }

        private void OnEnable()
        {
            PhysicsWorld.Register(this);
        }

        private void OnDisable()
        {
            PhysicsWorld.Unregister(this);
        }
    }
}
