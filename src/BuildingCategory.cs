/// <summary>
/// Three categories that buildings are sorted into: workstations, decor and comfort.
/// </summary>
public enum BuildingCategory
{
    Workstations,
    Decor,
    Comfort
}
