// Stand-in for the Unity 6 physics step: placeholder, replaced by the Physics2D stand-in.
namespace StandIn
{
    internal static class PhysicsWorld
    {
        internal static void Step(float deltaTime)
        {
        }
    }
}
