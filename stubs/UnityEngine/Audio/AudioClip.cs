// Stand-in for UnityEngine.AudioClip (Unity 6 engine API): a sound asset with a name and a length
// in seconds; no samples. A blank placeholder clip lasts 1 s unless its data says otherwise.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Length in seconds. A field (read-only in the engine) so that JSON data
        /// (<c>{"length": 2.5}</c>) and hosts (<c>new AudioClip { name = "Hit", length = 0.3f }</c>)
        /// can set it.
        /// </summary>
        public float length = 1f;

        /// <summary>Blank placeholder, as Resources.Load makes for a sound with no data.</summary>
        public AudioClip()
        {
        }
    }
}
