// Stand-in for UnityEngine.SpriteRenderer and SpriteMaskInteraction (Unity 6 engine API), values
// only: it keeps what it would draw and how; bounds are the sprite's box placed by the transform.

namespace UnityEngine
{
    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2
    }

    public class SpriteRenderer : Component
    {
        bool _enabled = true;
        Sprite _sprite;
        Material _sharedMaterial;
        Color _color = Color.white;
        bool _flipX;
        int _sortingLayerID;
        int _sortingOrder;
        SpriteMaskInteraction _maskInteraction;

        /// <summary>Whether it draws; a renderer is not a Behaviour, so this sends no messages.</summary>
        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set => _sharedMaterial = value;
        }

        public Color color
        {
            get => _color;
            set => _color = value;
        }

        public bool flipX
        {
            get => _flipX;
            set => _flipX = value;
        }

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

        public SpriteMaskInteraction maskInteraction
        {
            get => _maskInteraction;
            set => _maskInteraction = value;
        }

        /// <summary>
        /// World box around the sprite's corners as the transform places them (position, rotation,
        /// lossy scale); a zero box at the position when there is no sprite.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                if (_sprite == null)
                    return new Bounds(t.position, Vector3.zero);
                Bounds local = _sprite.bounds;
                Vector3 min = local.min;
                Vector3 max = local.max;
                var world = new Bounds(t.TransformPoint(min), Vector3.zero);
                world.Encapsulate(t.TransformPoint(new Vector3(max.x, min.y, min.z)));
                world.Encapsulate(t.TransformPoint(new Vector3(min.x, max.y, min.z)));
                world.Encapsulate(t.TransformPoint(new Vector3(max.x, max.y, min.z)));
                world.Encapsulate(t.TransformPoint(new Vector3(min.x, min.y, max.z)));
                world.Encapsulate(t.TransformPoint(max));
                return world;
            }
        }
    }
}
