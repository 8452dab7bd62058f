// Stand-in for UnityEngine.Tilemaps.TileBase, ITilemap and TileData (Unity 6 2D Tilemap package): a
// tile asset, shared by every cell that holds it, tells the tilemap what a cell shows and collides as.
namespace UnityEngine.Tilemaps
{
    /// <summary>A tile asset. The same instance sits in every cell it was set into.</summary>
    public abstract class TileBase : ScriptableObject
    {
        /// <summary>
        /// Fills what the cell at <paramref name="position"/> shows. The tilemap asks each time the
        /// tile is set into a cell; the base tile leaves the data as it came.
        /// </summary>
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
        }
    }

    /// <summary>The view of a tilemap a tile gets while the tilemap asks it for a cell's data.</summary>
    public class ITilemap
    {
        internal ITilemap()
        {
        }
    }

    /// <summary>What a tile says about one cell; the tilemap keeps it per cell.</summary>
    public struct TileData
    {
        private Sprite m_Sprite;
        private Color m_Color;
        private Matrix4x4 m_Transform;
        private Tile.ColliderType m_ColliderType;

        /// <summary>Data before a tile fills it: no sprite, white, identity transform, no collider.</summary>
        internal static TileData Blank => new TileData
        {
            m_Color = Color.white,
            m_Transform = Matrix4x4.identity,
            m_ColliderType = Tile.ColliderType.None,
        };

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public Matrix4x4 transform
        {
            get => m_Transform;
            set => m_Transform = value;
        }

        public Tile.ColliderType colliderType
        {
            get => m_ColliderType;
            set => m_ColliderType = value;
        }
    }
}
