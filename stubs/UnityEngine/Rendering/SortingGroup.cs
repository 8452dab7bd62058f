// Stand-in for UnityEngine.Rendering.SortingGroup (Unity 6 engine API), values only: the sorting
// layer and order the group's renderers would draw at.

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        int _sortingLayerID;
        int _sortingOrder;

        public int sortingLayerID
        {
            get => _sortingLayerID;
            set => _sortingLayerID = value;
        }

        public int sortingOrder
        {
            get => _sortingOrder;
            set => _sortingOrder = value;
        }
    }
}
