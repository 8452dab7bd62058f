/*
 * Nine collider pivot points forming a three-by-three grid, listed from bottom-left to top-right.
 */
namespace HeartOfTheForge.Mine
{
    public enum ColliderPivot
    {
        BottomLeft,
        Bottom,
        BottomRight,
        Left,
        Center,
        Right,
        TopLeft,
        Top,
        TopRight
    }
}
