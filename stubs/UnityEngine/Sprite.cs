// Stand-in for UnityEngine.Sprite (Unity 6 engine API): placeholder so that UI images can hold a
// sprite; the media stand-in owns the real one (merge: keep that one).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
