using System;
using System.Collections.Generic;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using GamePlay;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// The buildings the player carries into the mine (ladders, lamps): how many of each, which one
/// is chosen, placing the chosen one at the player's cell and taking placed ones back.
/// </summary>
public class BuildingPlayer : Singleton<BuildingPlayer>
{
    [SerializeField] private List<Building> buildings = new List<Building>();
    [SerializeField] private Tilemap buildingsTilemap;

    private readonly Dictionary<Building, int> amounts = new Dictionary<Building, int>();
    /// <summary>
    /// The cells where this player placed a building, so only those can be taken back.
    /// </summary>
    private readonly Dictionary<Vector3Int, Building> placed = new Dictionary<Vector3Int, Building>();
    private int selectedIndex;

    public event Action<Building, int> Received;

    public Building Selected => buildings.Count > 0 ? buildings[selectedIndex] : null;

    private void Start()
    {
        SingletonMono<GameModeController>.I.Area.Changed += OnAreaChanged;
        RefreshHUD();
    }

    protected override void OnDestroy()
    {
        if (SingletonMono<GameModeController>.I != null)
            SingletonMono<GameModeController>.I.Area.Changed -= OnAreaChanged;

        base.OnDestroy();
    }

    public int GetAmount(Building building)
    {
        return building != null && amounts.TryGetValue(building, out int amount) ? amount : 0;
    }

    public void AddBuilding(Building building, int amount)
    {
        if (building == null || amount <= 0)
            return;

        if (!buildings.Contains(building))
            buildings.Add(building);

        amounts[building] = GetAmount(building) + amount;
        Received?.Invoke(building, amount);
        RefreshHUD();
    }

    public void NextPlayerBuilding()
    {
        Select(1);
    }

    public void PreviousPlayerBuilding()
    {
        Select(-1);
    }

    /// <summary>
    /// Places the chosen building in the free cell where the player stands; only in the mine.
    /// </summary>
    public bool TryBuild()
    {
        Building building = Selected;
        if (!IsInMine() || building == null || GetAmount(building) <= 0)
            return false;

        Vector3Int cell = buildingsTilemap.WorldToCell(transform.position);
        if (!Singleton<BuildingSystem>.I.TryBuildInMine(transform.position, building))
            return false;

        placed[cell] = building;
        amounts[building] = GetAmount(building) - 1;
        SoundManager.I.PlaySound(SoundID.BuildingPlace);
        RefreshHUD();
        return true;
    }

    /// <summary>
    /// Takes back a building the player placed in the cell where they stand.
    /// </summary>
    public bool TryRemove()
    {
        if (!IsInMine())
            return false;

        Vector3Int cell = buildingsTilemap.WorldToCell(transform.position);
        if (!placed.TryGetValue(cell, out Building building) || !Singleton<BuildingSystem>.I.TryRemove(transform.position))
            return false;

        placed.Remove(cell);
        amounts[building] = GetAmount(building) + 1;
        SoundManager.I.PlaySound(SoundID.BuildingRemove);
        RefreshHUD();
        return true;
    }

    private void Select(int step)
    {
        if (buildings.Count == 0)
            return;

        selectedIndex = (selectedIndex + step + buildings.Count) % buildings.Count;
        SoundManager.I.PlaySound(SoundID.UISelect);
        RefreshHUD();
    }

    private static bool IsInMine()
    {
        return SingletonMono<GameModeController>.I != null && SingletonMono<GameModeController>.I.Area.Is(AreaMode.Mine);
    }

    private void OnAreaChanged(AreaMode previous, AreaMode current)
    {
        RefreshHUD();
    }

    /// <summary>
    /// The chosen building and its count show in the HUD while in the mine.
    /// </summary>
    private void RefreshHUD()
    {
        HUD hud = Singleton<HUD>.I;
        if (hud == null)
            return;

        if (!IsInMine() || Selected == null)
        {
            hud.HidePlayerBuilding();
            return;
        }

        hud.ShowPlayerBuilding(Selected.Icon, GetAmount(Selected));
    }
}
