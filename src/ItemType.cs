/// <summary>
/// Item categories: materials, parts, finished products and equipment.
/// </summary>
public enum ItemType
{
    Materials,
    Parts,
    FinishedProducts,
    Equipment,
}
