/// <summary>
/// Stations where recipes are crafted, with an extension method that gives each one a display name.
/// </summary>
public enum CraftStation
{
    None = 0,
    /// <summary>
    /// Unknown has the same value as None, so the switch treats both as one case and they get the
    /// fallback label.
    /// </summary>
    Unknown = None,
    Oven = 1,
    Anvil = 2,
    Workbench = 3,
    Grindstone = 4
}

public static class CraftStationExtensions
{
    public static string GetDisplayName(this CraftStation station) =>
        station switch
        {
            CraftStation.Oven => "Печь",
            CraftStation.Anvil => "Наковальня",
            CraftStation.Workbench => "Верстак",
            CraftStation.Grindstone => "Точильный круг",
            _ => "Рабочее место",
        };
}
