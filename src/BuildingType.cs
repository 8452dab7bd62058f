/// <summary>
/// Building kinds. None is explicitly zero, so it is the default value of any unset BuildingType
/// field.
/// </summary>
public enum BuildingType
{
    None = 0,
    Ladder,
    Anvil,
    Furnace,
    Chest,
    Workbench
}
