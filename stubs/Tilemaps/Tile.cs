// Stand-in for UnityEngine.Tilemaps.Tile (Unity 6 2D Tilemap package): a tile asset with one sprite,
// tint, transform and collider type, the same for every cell that holds it.
namespace UnityEngine.Tilemaps
{
    public class Tile : TileBase
    {
        /// <summary>How the cell collides: not at all, by its sprite's shape, or as the whole cell.</summary>
        public enum ColliderType
        {
            None = 0,
            Sprite = 1,
            Grid = 2,
        }

        // Serialized under the engine's names, so tile assets (JSON) set them directly.
#pragma warning disable CS0649 // set only from tile assets
        [SerializeField] private Sprite m_Sprite;
#pragma warning restore CS0649
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Matrix4x4 m_Transform = Matrix4x4.identity;
        [SerializeField] private ColliderType m_ColliderType = ColliderType.Sprite;

        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            tileData.sprite = m_Sprite;
            tileData.color = m_Color;
            tileData.transform = m_Transform;
            tileData.colliderType = m_ColliderType;
        }
    }
}
