// Stand-in for UnityEngine.Tilemaps.TilemapCollider2D (Unity 6 2D Tilemap package): one box for each
// cell of the tilemap on this object whose tile collides: the sprite's bounds for Sprite, else the cell.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine.Tilemaps
{
    [RequireComponent(typeof(Tilemap))]
    public sealed class TilemapCollider2D : Collider2D
    {
        [NonSerialized] private Tilemap m_Tilemap;
        [NonSerialized] private readonly List<PhysicsBox> m_Boxes = new List<PhysicsBox>();
        [NonSerialized] private bool m_BoxesValid;

        /// <summary>
        /// Follows the tilemap's cells while enabled (a set or cleared tile rebuilds the boxes on
        /// the next use); they may have changed while disabled, so the boxes are rebuilt now too.
        /// </summary>
        internal override void OnColliderEnabled()
        {
            m_Tilemap = GetComponent<Tilemap>();
            if (m_Tilemap != null)
                m_Tilemap.CellChanged += OnCellChanged;
            Invalidate();
        }

        internal override void OnColliderDisabled()
        {
            if (!ReferenceEquals(m_Tilemap, null))
                m_Tilemap.CellChanged -= OnCellChanged;
            m_Tilemap = null;
        }

        private void OnCellChanged(Vector3Int cell)
        {
            Invalidate();
        }

        private void Invalidate()
        {
            m_BoxesValid = false;
            ShapeVersion++;
        }

        internal override int LocalBoxCount
        {
            get
            {
                BuildBoxes();
                return m_Boxes.Count;
            }
        }

        internal override PhysicsBox GetLocalBox(int index)
        {
            BuildBoxes();
            return m_Boxes[index];
        }

        /// <summary>
        /// The cells' rects in the tilemap's local space (cell times the Grid's cell size); the
        /// collider maps them to world space with the object's position and scale, which is where
        /// CellToWorld puts them (rotation aside, which the physics stand-in ignores).
        /// </summary>
        private void BuildBoxes()
        {
            if (m_BoxesValid)
                return;
            m_Boxes.Clear();
            Tilemap tilemap = m_Tilemap ?? GetComponent<Tilemap>();
            if (tilemap != null)
            {
                foreach (Vector3Int cell in tilemap.UsedCells)
                {
                    Tile.ColliderType type = tilemap.GetCellColliderType(cell);
                    if (type == Tile.ColliderType.None)
                        continue;
                    Vector3 min = tilemap.CellToLocalInterpolated(new Vector3(cell.x, cell.y, cell.z));
                    Vector3 max = tilemap.CellToLocalInterpolated(new Vector3(cell.x + 1, cell.y + 1, cell.z));
                    Sprite sprite = tilemap.GetCellSprite(cell);
                    if (type == Tile.ColliderType.Sprite && sprite != null)
                    {
                        // The sprite's physics shape, taken as its bounds about the cell centre.
                        Vector3 center = (min + max) * 0.5f + sprite.bounds.center;
                        min = center - sprite.bounds.extents;
                        max = center + sprite.bounds.extents;
                    }
                    m_Boxes.Add(new PhysicsBox(min.x, min.y, max.x, max.y));
                }
            }
            m_BoxesValid = true;
        }
    }
}
