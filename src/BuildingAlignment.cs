/// <summary>
/// Two ways to align a building: by its bottom or its center.
/// </summary>
public enum BuildingAlignment
{
    Bottom,
    Center
}
