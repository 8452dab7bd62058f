// Stand-in for UnityEngine.RaycastHit2D (Unity 6 engine API): what a ray or shape cast hit.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Distance;
        private float m_Fraction;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Fraction = fraction;
        }

        /// <summary>The collider hit; null when nothing was hit.</summary>
        public Collider2D collider => m_Collider;

        /// <summary>The world point where the cast shape met the collider's surface.</summary>
        public Vector2 point => m_Point;

        /// <summary>The surface normal at the hit; against the cast direction when the cast started inside.</summary>
        public Vector2 normal => m_Normal;

        /// <summary>How far the shape travelled before the hit.</summary>
        public float distance => m_Distance;

        /// <summary>The distance as a fraction of the cast's length.</summary>
        public float fraction => m_Fraction;
    }
}
