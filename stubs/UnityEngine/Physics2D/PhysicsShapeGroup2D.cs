// Stand-in for UnityEngine.PhysicsShapeGroup2D (Unity 6 engine API): a list of shapes for a
// CustomCollider2D, each kept as axis-aligned boxes (an edge chain as one box per segment).
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class PhysicsShapeGroup2D
    {
        internal readonly List<PhysicsBox> Boxes;
        private int m_ShapeCount;

        /// <summary>The capacities only size the initial storage, as in the engine.</summary>
        public PhysicsShapeGroup2D(int shapeCapacity = 1, int vertexCapacity = 4)
        {
            Boxes = new List<PhysicsBox>(Math.Max(shapeCapacity, 1));
        }

        public int shapeCount => m_ShapeCount;

        public void Clear()
        {
            Boxes.Clear();
            m_ShapeCount = 0;
        }

        /// <summary>
        /// Adds an open chain of edges through the vertices (at least two) and returns its shape
        /// index. Each segment becomes the box around it, grown by the edge radius.
        /// </summary>
        public int AddEdges(List<Vector2> vertices, float edgeRadius = 0f)
        {
            if (vertices == null)
                throw new ArgumentNullException(nameof(vertices));
            if (vertices.Count < 2)
                throw new ArgumentException("An edges shape needs at least two vertices.", nameof(vertices));
            if (edgeRadius < 0f)
                throw new ArgumentException("The edge radius cannot be negative.", nameof(edgeRadius));

            for (int i = 1; i < vertices.Count; i++)
            {
                Vector2 start = vertices[i - 1];
                Vector2 end = vertices[i];
                Boxes.Add(new PhysicsBox(start.x, start.y, end.x, end.y).Inflate(edgeRadius));
            }
            return m_ShapeCount++;
        }
    }
}
