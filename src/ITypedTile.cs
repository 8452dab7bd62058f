/// <summary>
/// Tile contract that exposes the tile's TileType.
/// </summary>
public interface ITypedTile
{
    TileType Type { get; }
}
