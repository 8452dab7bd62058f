// Stand-in for the input system's device update: placeholder, replaced by the InputSystem stand-in.
namespace StandIn
{
    public static class InputHost
    {
        internal static void ApplyFrame()
        {
        }
    }
}
