// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and VertexHelper (Unity UI package): a UI
// element's color and raycast flag as values; meshes are collected but never drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Fills the mesh the engine would draw; the stand-in never draws it.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>Collects the vertices and triangles a graphic builds.</summary>
    public class VertexHelper
    {
        readonly List<(Vector3 position, Color color, Vector2 uv0)> _vertices = new List<(Vector3, Color, Vector2)>();
        readonly List<int> _indices = new List<int>();

        public void Clear()
        {
            _vertices.Clear();
            _indices.Clear();
        }

        public void AddVert(Vector3 position, Color color, Vector2 uv0) => _vertices.Add((position, color, uv0));

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }
    }
}
