// Stand-in for UnityEngine.Material (Unity 6 engine API): a placeholder asset known by its name;
// the game only hands materials to renderers.

namespace UnityEngine
{
    public class Material : Object
    {
        /// <summary>Blank placeholder, as Resources.Load makes for a material with no data.</summary>
        public Material()
        {
        }
    }
}
