// Stand-in for UnityEngine.ContactFilter2D (Unity 6 engine API): which layers and whether
// triggers a query returns.
namespace UnityEngine
{
    public struct ContactFilter2D
    {
        /// <summary>Whether trigger colliders are returned (the default false leaves them out).</summary>
        public bool useTriggers;
        /// <summary>Whether layerMask filters the results.</summary>
        public bool useLayerMask;
        public LayerMask layerMask;

        /// <summary>A filter that returns everything, triggers included.</summary>
        public static ContactFilter2D noFilter => new ContactFilter2D { useTriggers = true };

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }
}
