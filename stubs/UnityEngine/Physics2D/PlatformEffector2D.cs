// Stand-in for UnityEngine.PlatformEffector2D (Unity 6 engine API): makes the colliders on its object
// that are usedByEffector one-way platforms in the physics step (solid only from above).
namespace UnityEngine
{
    public sealed class PlatformEffector2D : Behaviour
    {
        private bool m_UseOneWay = true;
        private float m_SurfaceArc = 180f;

        /// <summary>Whether the colliders let bodies through except onto their top; off makes them solid.</summary>
        public bool useOneWay
        {
            get => m_UseOneWay;
            set => m_UseOneWay = value;
        }

        /// <summary>Kept as a value: the stand-in's one-way surface is always the top face.</summary>
        public float surfaceArc
        {
            get => m_SurfaceArc;
            set => m_SurfaceArc = value;
        }
    }
}
