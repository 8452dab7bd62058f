/// <summary>
/// Ground kinds: dirt, stone and deep stone.
/// </summary>
public enum GroundType
{
    Dirt,
    Stone,
    DeepStone
}
