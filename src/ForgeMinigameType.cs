/// <summary>
/// The four forge minigames: oven, anvil, workbench and grindstone.
/// </summary>
public enum ForgeMinigameType
{
    Oven,
    Anvil,
    Workbench,
    Grindstone
}
