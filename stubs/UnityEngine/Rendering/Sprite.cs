// Stand-in for UnityEngine.Sprite (Unity 6 engine API): an image asset reduced to its name and its
// local bounds; no texture. A blank placeholder is a 1×1 unit box centred on its pivot.

namespace UnityEngine
{
    public class Sprite : Object
    {
        /// <summary>Local bounds centre and size in world units (JSON: {"size": {"x": 2, "y": 1, "z": 0}}).</summary>
        Vector3 center = Vector3.zero;
        Vector3 size = new Vector3(1f, 1f, 0f);

        /// <summary>Blank placeholder, as Resources.Load makes for art with no data.</summary>
        public Sprite()
        {
        }

        /// <summary>The sprite's box in its own space, relative to the pivot.</summary>
        public Bounds bounds => new Bounds(center, size);
    }
}
