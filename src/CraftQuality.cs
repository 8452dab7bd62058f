/// <summary>
/// Four craft quality grades, numbered from Rough at 0 to Masterwork at 3.
/// </summary>
public enum CraftQuality
{
    Rough,
    Standard,
    Fine,
    Masterwork
}
