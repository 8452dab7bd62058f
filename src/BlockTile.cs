/*
 * A plain single-sprite tile with the same digging and reward settings as the rule tile but no
 * TileType, so it never matches a rule tile's typed neighbour codes.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "Block Tile", menuName = "Tiles/Block Tile")]
public sealed class BlockTile : Tile, IDiggableTile
{
    [Header("Digging")]
    [SerializeField] private bool _isDiggable = true;
    [SerializeField, Min(1)] private int _hitsToBreak = 1;

    [Header("Reward")]
    [SerializeField] private ItemPickup _pickupPrefab;
    [SerializeField, Min(0)] private int _resourceAmount;

    public bool IsDiggable => _isDiggable;
    public int HitsToBreak => _hitsToBreak;
    public ItemPickup ItemPickup => _pickupPrefab;
    public int ResourceAmount => _resourceAmount;
}
