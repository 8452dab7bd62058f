/// <summary>
/// Kinds of actor the game refers to, including a separate Horse1 member.
/// </summary>
public enum Actor
{
    Oakling,
    Longbeard,
    Horse,
    Lumberjack,
    Knight,
    Peasant,
    Horse1
}
