public enum TileType
{
    /// <summary>
    /// None is zero, so default tiles have no type.
    /// </summary>
    None,
    Dirt,   // земля
    Stone,  // камень
    DeepStone, // глубокий камень
    Grass  // трава
}
