// Stand-in for UnityEngine.Sprite (Unity 6 engine API), temporary until the sprite stand-in is merged.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
