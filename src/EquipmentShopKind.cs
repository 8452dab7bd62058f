/// <summary>
/// Equipment shop kinds: pickaxe, lantern and backpack.
/// </summary>
public enum EquipmentShopKind
{
    Pickaxe,
    Lantern,
    Backpack
}
