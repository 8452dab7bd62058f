// Stand-in for UnityEngine.CustomCollider2D (Unity 6 engine API): holds a copy of the shapes of a
// PhysicsShapeGroup2D, each as its axis-aligned box.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public sealed class CustomCollider2D : Collider2D
    {
        private List<PhysicsBox> m_Boxes = new List<PhysicsBox>();

        /// <summary>Replaces the collider's shapes with a copy of the group's.</summary>
        public void SetCustomShapes(PhysicsShapeGroup2D physicsShapeGroup)
        {
            if (physicsShapeGroup == null)
                throw new System.ArgumentNullException(nameof(physicsShapeGroup));
            m_Boxes.Clear();
            m_Boxes.AddRange(physicsShapeGroup.Boxes);
            ShapeVersion++;
        }

        public void ClearCustomShapes()
        {
            m_Boxes.Clear();
            ShapeVersion++;
        }

        internal override int LocalBoxCount => m_Boxes.Count;

        internal override PhysicsBox GetLocalBox(int index) => m_Boxes[index];
    }
}
