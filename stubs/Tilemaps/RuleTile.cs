// Stand-in for RuleTile and RuleTile<T> (Unity 2D Tilemap Extras package, namespace UnityEngine): a
// tile whose look follows its neighbours. Nothing is drawn here, so every cell gets the default sprite
// and collider; the neighbour test RuleMatch is kept for the game's subclasses.
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class RuleTile : TileBase
    {
        // Serialized under the package's names, so tile assets (JSON) set them directly.
        public Sprite m_DefaultSprite;
        public Tile.ColliderType m_DefaultColliderType = Tile.ColliderType.Sprite;

        /// <summary>
        /// Whether the tile <paramref name="other"/> found in a neighbouring cell satisfies the
        /// neighbour code <paramref name="neighbor"/>: This wants this same tile asset, NotThis any
        /// other tile or none; other codes (a subclass's) match anything here.
        /// </summary>
        public virtual bool RuleMatch(int neighbor, TileBase other)
        {
            switch (neighbor)
            {
                case TilingRuleOutput.Neighbor.This:
                    return other == this;
                case TilingRuleOutput.Neighbor.NotThis:
                    return other != this;
            }
            return true;
        }

        /// <summary>Every cell shows the default sprite, untinted, untransformed, with the default collider.</summary>
        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            tileData.sprite = m_DefaultSprite;
            tileData.color = Color.white;
            tileData.transform = Matrix4x4.identity;
            tileData.colliderType = m_DefaultColliderType;
        }

        public class TilingRuleOutput
        {
            /// <summary>The neighbour codes; subclasses add their own from 3 up.</summary>
            public class Neighbor
            {
                public const int This = 1;
                public const int NotThis = 2;
            }
        }
    }

    /// <summary>A rule tile whose neighbour codes are the constants of <typeparamref name="T"/>.</summary>
    public class RuleTile<T> : RuleTile
    {
    }
}
