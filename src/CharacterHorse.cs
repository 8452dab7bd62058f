/// <summary>
/// Adds nothing to AbstractCharacter and is used as its own component type.
/// </summary>
public class CharacterHorse : AbstractCharacter
{
}
