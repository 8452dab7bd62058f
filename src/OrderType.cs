/// <summary>
/// Order kinds: story orders and regular orders.
/// </summary>
public enum OrderType
{
    Story,
    Regular
}
