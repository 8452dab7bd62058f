/// <summary>
/// Tile contract that exposes the tile's BuildingType.
/// </summary>
public interface IBuildingTile
{
    BuildingType Type { get; }
}
