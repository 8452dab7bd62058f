/// <summary>
/// Oven heat zones: cold, safe and hot.
/// </summary>
public enum OvenHeatZone
{
    Cold,
    Safe,
    Hot
}
