// Stand-in for UnityEngine.GridLayout and UnityEngine.Grid (Unity 6 engine API): a rectangular cell
// layout in the local space of the object's transform; cell (x, y, z) starts at local (x, y, z) times
// the cell size and covers one cell size from there.
namespace UnityEngine
{
    /// <summary>
    /// The conversions between cells and positions shared by <see cref="Grid"/> and the tilemaps laid
    /// out on it. Positions in local space are the cell times the cell size; world space goes through
    /// the object's own transform.
    /// </summary>
    public class GridLayout : Behaviour
    {
        /// <summary>The cell size this layout uses; a Grid's own, a tilemap's comes from its Grid.</summary>
        internal virtual Vector3 LayoutCellSize => new Vector3(1f, 1f, 0f);

        /// <summary>The cell holding a world position (floored on each axis).</summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            Vector3 size = LayoutCellSize;
            return new Vector3Int(
                Mathf.FloorToInt(local.x / Step(size.x)),
                Mathf.FloorToInt(local.y / Step(size.y)),
                Mathf.FloorToInt(local.z / Step(size.z)));
        }

        /// <summary>The world position of the cell's lower-left corner.</summary>
        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            return transform.TransformPoint(CellToLocalInterpolated(cellPosition));
        }

        /// <summary>A fractional cell position in local space: (1.5, 0.5) is the middle of cell (1, 0).</summary>
        public Vector3 CellToLocalInterpolated(Vector3 cellPosition)
        {
            Vector3 size = LayoutCellSize;
            return new Vector3(
                cellPosition.x * Step(size.x),
                cellPosition.y * Step(size.y),
                cellPosition.z * Step(size.z));
        }

        /// <summary>
        /// An axis whose cell size is 0 (z, usually) counts cells in whole units, as the engine does:
        /// a world z of -10 lands in cell z -10.
        /// </summary>
        private static float Step(float size)
        {
            return size == 0f ? 1f : size;
        }
    }

    /// <summary>The parent of tilemaps: holds the cell size they are laid out with.</summary>
    public sealed class Grid : GridLayout
    {
        private Vector3 m_CellSize = new Vector3(1f, 1f, 0f);

        public Vector3 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
        }

        internal override Vector3 LayoutCellSize => m_CellSize;
    }
}
