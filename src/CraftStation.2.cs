public enum CraftStation
{
    /// <summary>
    /// Unknown is zero, the default for an unset station.
    /// </summary>
    Unknown,
    Oven,
    Anvil,
    Workbench,
    Grindstone
}
