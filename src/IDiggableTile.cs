/// <summary>
/// Tile contract for digging: whether the tile can be dug, how many hits break it, and which pickup
/// and resource amount it gives.
/// </summary>
public interface IDiggableTile
{
    bool IsDiggable { get; }
    int HitsToBreak { get; }
    ItemPickup ItemPickup { get; }
    int ResourceAmount { get; }   // сколько ресурса выпадает
}
