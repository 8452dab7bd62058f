/*
 * A tile asset that, besides its sprite, stores a rectangular collider description in cell-local
 * units: on or off, pivot, size and offset. The chunk collider builder reads this description
 * through the properties, while the tile reports no collider of its own to the tilemap.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

namespace HeartOfTheForge.Mine
{
    [CreateAssetMenu(
        fileName = "ConfigurableColliderTile",
        menuName = "Heart Of The Forge/Tiles/Configurable Collider Tile")]
    public sealed class ConfigurableColliderTile : Tile
    {
        [Header("Custom Collider")]
        [SerializeField]
        private bool colliderEnabled = true;

        [SerializeField]
        private ColliderPivot colliderPivot = ColliderPivot.Center;

        [SerializeField]
        private Vector2 colliderSize = Vector2.one;

        [SerializeField]
        private Vector2 colliderOffset;

        public bool ColliderEnabled => colliderEnabled;
        public Vector2 ColliderOffset => colliderOffset;

        /// <summary>
        /// Negative sizes clamp to zero, which the chunk builder treats as no collider.
        /// </summary>
        public Vector2 ColliderSize => new(
            Mathf.Max(0f, colliderSize.x),
            Mathf.Max(0f, colliderSize.y));
        public ColliderPivot ColliderPivot => colliderPivot;

        /// <summary>
        /// Center of the rectangle relative to the cell center. The pivot places the matching point
        /// of the rectangle at the same point of the cell, and colliderOffset then moves it.
        /// BottomLeft with size (0.5, 0.5) gives pivotOffset (-0.5, -0.5) plus sizeOffset (0.25,
        /// 0.25), so (-0.25, -0.25), the cell's lower-left quarter.
        /// </summary>
        public Vector2 ColliderCenter
        {
            get
            {
                Vector2 pivot = GetNormalizedPivot(colliderPivot);
                Vector2 pivotOffset = pivot - Vector2.one * 0.5f;
                Vector2 sizeOffset = new(
                    (0.5f - pivot.x) * ColliderSize.x,
                    (0.5f - pivot.y) * ColliderSize.y);

                return pivotOffset + colliderOffset + sizeOffset;
            }
        }

        /// <summary>
        /// Pivot as a fraction of width and height measured from the lower-left; unlisted values
        /// fall back to the center.
        /// </summary>
        private static Vector2 GetNormalizedPivot(ColliderPivot pivot)
        {
            return pivot switch
            {
                ColliderPivot.BottomLeft => new Vector2(0f, 0f),
                ColliderPivot.Bottom => new Vector2(0.5f, 0f),
                ColliderPivot.BottomRight => new Vector2(1f, 0f),
                ColliderPivot.Left => new Vector2(0f, 0.5f),
                ColliderPivot.Center => new Vector2(0.5f, 0.5f),
                ColliderPivot.Right => new Vector2(1f, 0.5f),
                ColliderPivot.TopLeft => new Vector2(0f, 1f),
                ColliderPivot.Top => new Vector2(0.5f, 1f),
                ColliderPivot.TopRight => new Vector2(1f, 1f),
                _ => new Vector2(0.5f, 0.5f),
            };
        }

        public override void GetTileData(
            Vector3Int position,
            ITilemap tilemap,
            ref TileData tileData)
        {
            base.GetTileData(position, tilemap, ref tileData);

            // Hide Unity's tilemap collider path; the controller collects this data.
            tileData.colliderType = ColliderType.None;
        }
    }
}
