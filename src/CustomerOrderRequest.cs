/// <summary>
/// A regular customer's offer: the order they bring to the counter.
/// </summary>
public sealed class CustomerOrderRequest
{
    public CustomerOrderRequest(CraftOrder order)
    {
        Order = order;
    }

    public CraftOrder Order { get; }
}
