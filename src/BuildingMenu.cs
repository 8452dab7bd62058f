using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using UnityEngine;

/// <summary>
/// What can be built: the forge's buildings, raised at the drafting table, and the mine's, bought
/// into the player's kit. Both are paid with the forge's money and the items in storage.
/// </summary>
public class BuildingMenu : Singleton<BuildingMenu>
{
    [SerializeField] private List<Building> forgeBuildings = new List<Building>();
    [SerializeField] private List<Building> mineBuildings = new List<Building>();
    [SerializeField] private DraftingTable draftingTable;

    public IEnumerable<Building> ForgeBuildings => forgeBuildings;

    public IEnumerable<Building> MineBuildings => mineBuildings;

    /// <summary>
    /// Unlocks a building at the drafting table; one already listed is not added twice.
    /// </summary>
    public void AddBuildingForForge(Building building)
    {
        if (building != null && !forgeBuildings.Contains(building))
            forgeBuildings.Add(building);
    }

    public bool CanPurchaseForForge(Building building) => forgeBuildings.Contains(building) && CanAfford(building);

    public bool CanPurchaseForMine(Building building) => mineBuildings.Contains(building) && BuildingPlayer.I != null && CanAfford(building);

    /// <summary>
    /// Pays for one mine building and puts it into the player's kit.
    /// </summary>
    public bool TryPurchaseForMine(Building building)
    {
        if (!CanPurchaseForMine(building))
            return false;

        Spend(building);
        BuildingPlayer.I.AddBuilding(building, 1);
        return true;
    }

    /// <summary>
    /// Takes the building's money and item costs; the caller has checked they are there.
    /// </summary>
    public void Spend(Building building)
    {
        if (building == null)
            return;

        if (ForgeManager.I != null)
            ForgeManager.I.Money -= building.MoneyCost;

        foreach (Building.Cost cost in building.ItemCosts)
        {
            if (cost.item != null && cost.amount > 0)
                Storage.I.TryRemove(cost.item, cost.amount);
        }
    }

    /// <summary>
    /// Opens the construction window at the forge's drafting table.
    /// </summary>
    public bool Open()
    {
        return ConstructionUI.I != null && ConstructionUI.I.Open(draftingTable, null);
    }

    private bool CanAfford(Building building)
    {
        if (building == null || ForgeManager.I == null || ForgeManager.I.Money < building.MoneyCost)
            return false;

        foreach (Building.Cost cost in building.ItemCosts)
        {
            if (cost.item != null && cost.amount > 0 && (Storage.I == null || !Storage.I.Has(cost.item, cost.amount)))
                return false;
        }

        return true;
    }
}
