/// <summary>
/// Two area modes, one for the mine and one for the surface.
/// </summary>
public enum AreaMode
{
    Mine,
    Surface
}
