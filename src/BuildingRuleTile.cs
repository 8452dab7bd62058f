/*
 * Rule tile asset that also carries a BuildingType, exposed through IBuildingTile.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(menuName = "Tiles/Building Rule Tile")]
public class BuildingRuleTile : RuleTile, IBuildingTile
{
    [SerializeField] private BuildingType type;

    public BuildingType Type => type;
}
