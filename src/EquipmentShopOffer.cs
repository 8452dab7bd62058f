/*
 * A serializable shop entry that raises the pickaxe level, the lantern level or the inventory
 * capacity to a fixed target. GetCurrentValue reads the present value for the entry's kind, and
 * IsSupported checks that the needed component exists and that the target stays within that kind's
 * maximum. Apply gives a missing lantern first, then calls the matching single-step upgrade until
 * the current value reaches the target.
 */
using System;
using GamePlay;
using UnityEngine;

[Serializable]
public sealed class EquipmentShopOffer
{
    [SerializeField] private string title;
    [SerializeField, TextArea] private string description;
    [SerializeField] private Sprite icon;
    [SerializeField] private EquipmentShopKind kind;
    [SerializeField, Min(0)] private int price;
    /// <summary>
    /// An absolute level, or a capacity for backpacks, that the purchase raises to; it is not a
    /// number of upgrade steps.
    /// </summary>
    [SerializeField, Min(1)] private int targetValue = 2;
    [SerializeField] private bool available = true;

    public string Title => title;
    public string Description => description;
    public Sprite Icon => icon;
    public EquipmentShopKind Kind => kind;
    /// <summary>
    /// Negative serialized prices read as 0.
    /// </summary>
    public int Price => Mathf.Max(0, price);
    public int TargetValue => targetValue;
    public bool Available => available;

    public int GetCurrentValue(PlayerMiner miner, PlayerLantern lantern)
    {
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe:
                return miner != null ? miner.PickaxeLevel : 0;
            case EquipmentShopKind.Lantern:
                // A player without a lantern counts as level 0.
                return lantern != null && lantern.HasLantern ? lantern.LanternLevel : 0;
            case EquipmentShopKind.Backpack:
                return Inventory.I != null ? Inventory.I.Capacity : 0;
            default:
                return 0;
        }
    }

    public bool IsSupported(PlayerMiner miner, PlayerLantern lantern)
    {
        // Rejects a non-positive target that bypassed the inspector's Min.
        if (targetValue <= 0) return false;
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe:
                return miner != null && targetValue <= PlayerMiner.MaxPickaxeLevel;
            case EquipmentShopKind.Lantern:
                return lantern != null && targetValue <= PlayerLantern.MaxLanternLevel;
            case EquipmentShopKind.Backpack:
                return Inventory.I != null && targetValue <= Inventory.MaxInventoryCapacity;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns true without upgrading if the value already meets the target. Otherwise each pass
    /// performs one upgrade, so pickaxe level 1 with target 3 makes two UpgradePickaxe calls. A
    /// failed step returns false, and earlier steps stay applied.
    /// </summary>
    public bool Apply(PlayerMiner miner, PlayerLantern lantern)
    {
        if (!IsSupported(miner, lantern)) return false;
        // The lantern is given before the loop so that GetCurrentValue reads its level instead of
        // 0.
        if (kind == EquipmentShopKind.Lantern && !lantern.HasLantern) lantern.GiveLantern();

        while (GetCurrentValue(miner, lantern) < targetValue)
        {
            bool upgraded;
            switch (kind)
            {
                case EquipmentShopKind.Pickaxe:
                    upgraded = miner.UpgradePickaxe();
                    break;
                case EquipmentShopKind.Lantern:
                    upgraded = lantern.UpgradeLantern();
                    break;
                case EquipmentShopKind.Backpack:
                    upgraded = Inventory.I.UpgradeInventory();
                    break;
                default:
                    upgraded = false;
                    break;
            }
            if (!upgraded) return false;
        }
        return true;
    }
}
