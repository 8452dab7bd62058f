// Stand-in for UnityEngine.BoxCollider2D (Unity 6 engine API): one box of the given size around
// the collider's offset.
namespace UnityEngine
{
    public sealed class BoxCollider2D : Collider2D
    {
        private Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get => m_Size;
            set
            {
                m_Size = value;
                ShapeVersion++;
            }
        }

        internal override int LocalBoxCount => 1;

        internal override StandIn.PhysicsBox GetLocalBox(int index) => StandIn.PhysicsBox.FromCenter(Vector2.zero, m_Size);
    }
}
