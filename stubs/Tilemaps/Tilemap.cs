// Stand-in for UnityEngine.Tilemaps.Tilemap (Unity 6 2D Tilemap package): cells laid out on the Grid
// of a parent, each holding a shared tile asset and the data that tile gave for it. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public sealed class Tilemap : GridLayout
    {
        private Color m_Color = Color.white;
        private Vector3 m_TileAnchor = new Vector3(0.5f, 0.5f, 0f);

        // Runtime state: the game builds its tilemaps in scenes and never clones one.
        [NonSerialized] private readonly Dictionary<Vector3Int, TileBase> m_Tiles = new Dictionary<Vector3Int, TileBase>();
        [NonSerialized] private readonly Dictionary<Vector3Int, TileData> m_CellData = new Dictionary<Vector3Int, TileData>();
        [NonSerialized] private BoundsInt m_Bounds;
        [NonSerialized] private ITilemap m_View;

        /// <summary>
        /// Raised for each cell whose tile was set, replaced or removed, after the change; for other
        /// stand-in parts (a tilemap collider) that follow the cells.
        /// </summary>
        internal event Action<Vector3Int> CellChanged;

        /// <summary>The tint of the whole tilemap.</summary>
        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        /// <summary>
        /// The box of cells the tilemap spans: it grows to take in every cell a tile is set into and
        /// shrinks to the cells holding tiles only on <see cref="CompressBounds"/>.
        /// </summary>
        public BoundsInt cellBounds => m_Bounds;

        /// <summary>The cell size of the Grid on this object or a parent; (1, 1, 0) without one.</summary>
        internal override Vector3 LayoutCellSize
        {
            get
            {
                Grid grid = GetComponentInParent<Grid>(true);
                return grid != null ? grid.cellSize : new Vector3(1f, 1f, 0f);
            }
        }

        /// <summary>The cells holding a tile, for other stand-in parts.</summary>
        internal IEnumerable<Vector3Int> UsedCells => m_Tiles.Keys;

        /// <summary>How the cell collides, as its tile said when set; None for an empty cell.</summary>
        internal Tile.ColliderType GetCellColliderType(Vector3Int position)
        {
            return m_CellData.TryGetValue(position, out TileData data) ? data.colliderType : Tile.ColliderType.None;
        }

        internal Sprite GetCellSprite(Vector3Int position)
        {
            return m_CellData.TryGetValue(position, out TileData data) ? data.sprite : null;
        }

        public TileBase GetTile(Vector3Int position)
        {
            return m_Tiles.TryGetValue(position, out TileBase tile) ? tile : null;
        }

        public bool HasTile(Vector3Int position)
        {
            return m_Tiles.ContainsKey(position);
        }

        /// <summary>
        /// Puts <paramref name="tile"/> (the asset itself, not a copy) into the cell, or empties the
        /// cell for null; the tile is asked for the cell's data at once.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                if (!m_Tiles.Remove(position))
                    return;
                m_CellData.Remove(position);
            }
            else
            {
                m_Tiles[position] = tile;
                m_CellData[position] = AskTileData(position, tile);
                Encapsulate(position);
            }
            CellChanged?.Invoke(position);
        }

        /// <summary>Empties every cell; the bounds become empty too.</summary>
        public void ClearAllTiles()
        {
            var cleared = new List<Vector3Int>(m_Tiles.Keys);
            m_Tiles.Clear();
            m_CellData.Clear();
            m_Bounds = default;
            foreach (Vector3Int position in cleared)
                CellChanged?.Invoke(position);
        }

        /// <summary>Shrinks <see cref="cellBounds"/> to the smallest box holding every tile.</summary>
        public void CompressBounds()
        {
            m_Bounds = default;
            foreach (Vector3Int position in m_Tiles.Keys)
                Encapsulate(position);
        }

        /// <summary>The transform the cell's tile gave it; identity for an empty cell.</summary>
        public Matrix4x4 GetTransformMatrix(Vector3Int position)
        {
            return m_CellData.TryGetValue(position, out TileData data) ? data.transform : Matrix4x4.identity;
        }

        /// <summary>The cell's anchor point (its middle) in this tilemap's local space.</summary>
        public Vector3 GetCellCenterLocal(Vector3Int position)
        {
            return CellToLocalInterpolated(position + m_TileAnchor);
        }

        /// <summary>The cell's anchor point (its middle) in world space.</summary>
        public Vector3 GetCellCenterWorld(Vector3Int position)
        {
            return transform.TransformPoint(GetCellCenterLocal(position));
        }

        private TileData AskTileData(Vector3Int position, TileBase tile)
        {
            m_View ??= new ITilemap();
            TileData data = TileData.Blank;
            StandIn.Engine.Guard(() => tile.GetTileData(position, m_View, ref data));
            return data;
        }

        private void Encapsulate(Vector3Int position)
        {
            if (m_Bounds.size.x <= 0 || m_Bounds.size.y <= 0 || m_Bounds.size.z <= 0)
            {
                m_Bounds = new BoundsInt(position, Vector3Int.one);
                return;
            }
            Vector3Int min = m_Bounds.min;
            Vector3Int max = m_Bounds.max;
            min = new Vector3Int(Math.Min(min.x, position.x), Math.Min(min.y, position.y), Math.Min(min.z, position.z));
            max = new Vector3Int(Math.Max(max.x, position.x + 1), Math.Max(max.y, position.y + 1), Math.Max(max.z, position.z + 1));
            m_Bounds = new BoundsInt(min, max - min);
        }
    }
}
