/*
 * Plain tile asset that also carries a BuildingType, exposed through IBuildingTile.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(menuName = "Tiles/Building Tile")]
public class BuildingTile : Tile, IBuildingTile
{
    [SerializeField] private BuildingType type;

    public BuildingType Type => type;
}
