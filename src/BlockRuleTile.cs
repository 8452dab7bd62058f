/*
 * A rule tile with a TileType plus digging and reward settings, whose tiling rules can also
 * require a neighbour of a given terrain type. RuleMatch answers the four extra codes by the
 * neighbour's Type and passes every other code to the base rule tile.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "Block Rule Tile", menuName = "Tiles/Block Rule Tile")]
public sealed class BlockRuleTile : RuleTile<BlockRuleTile.Neighbor>, IDiggableTile, ITypedTile
{
    public class Neighbor : RuleTile.TilingRuleOutput.Neighbor
    {
        /// <summary>
        /// Codes start at 3, past the base codes This (1) and NotThis (2).
        /// </summary>
        public const int Dirt = 3;
        public const int Stone = 4;
        public const int DeepStone = 5;
        public const int Grass = 6;
    }

    [Header("Tile")]
    [SerializeField] private TileType _type;

    [Header("Digging")]
    [SerializeField] private bool _isDiggable = true;
    [SerializeField, Min(1)] private int _hitsToBreak = 1;

    [Header("Reward")]
    [SerializeField] private ItemPickup _pickupPrefab;
    [SerializeField, Min(0)] private int _resourceAmount;

    public TileType Type => _type;
    public bool IsDiggable => _isDiggable;
    public int HitsToBreak => _hitsToBreak;
    public ItemPickup ItemPickup => _pickupPrefab;
    public int ResourceAmount => _resourceAmount;

    public override bool RuleMatch(int neighbor, TileBase other)
    {
        switch (neighbor)
        {
            // Any ITypedTile of that Type matches, not only this class; an empty cell or an
            // untyped tile does not.
            case Neighbor.Dirt: return other is ITypedTile { Type: TileType.Dirt };
            case Neighbor.Stone: return other is ITypedTile { Type: TileType.Stone };
            case Neighbor.DeepStone: return other is ITypedTile { Type: TileType.DeepStone };
            case Neighbor.Grass: return other is ITypedTile { Type: TileType.Grass };
        }

        return base.RuleMatch(neighbor, other);
    }
}
