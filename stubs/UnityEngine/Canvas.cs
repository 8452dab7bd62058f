// Stand-in for UnityEngine.Canvas, CanvasGroup, CanvasRenderer, RenderMode and RectTransformUtility
// (Unity 6 engine API, UI module): values and the screen/rect maths; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    /// <summary>
    /// A root screen-space canvas drives its own RectTransform as the engine does: screen-sized
    /// (1920x1080) and, for an overlay, placed so that its world units are screen pixels; with a
    /// camera, placed planeDistance in front of it and scaled to fill its view.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode _renderMode;
        Camera _worldCamera;
        float _planeDistance = 100f;

        public RenderMode renderMode
        {
            get => _renderMode;
            set
            {
                _renderMode = value;
                DriveRootRect();
            }
        }

        public Camera worldCamera
        {
            get => _worldCamera;
            set
            {
                _worldCamera = value;
                DriveRootRect();
            }
        }

        public float planeDistance
        {
            get => _planeDistance;
            set
            {
                _planeDistance = value;
                DriveRootRect();
            }
        }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public int targetDisplay { get; set; }

        /// <summary>True when no canvas sits above this one.</summary>
        public bool isRootCanvas => ParentCanvas() == null;

        /// <summary>The top-most canvas of this canvas's hierarchy (itself when it is a root).</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Canvas parent = ParentCanvas(); parent != null; parent = parent.ParentCanvas())
                    root = parent;
                return root;
            }
        }

        /// <summary>Layout is not computed by the stand-in, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases()
        {
        }

        void OnEnable() => DriveRootRect();

        void LateUpdate() => DriveRootRect();

        Canvas ParentCanvas()
        {
            Transform parent = transform.parent;
            return parent == null ? null : parent.GetComponentInParent<Canvas>();
        }

        void DriveRootRect()
        {
            if (!(transform is RectTransform rect) || !isRootCanvas || _renderMode == RenderMode.WorldSpace)
                return;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(Screen.Width, Screen.height);
            if (_renderMode == RenderMode.ScreenSpaceCamera && _worldCamera != null)
            {
                Transform camera = _worldCamera.transform;
                float scale = 2f * _worldCamera.HalfHeightAt(_planeDistance) / Screen.height;
                rect.position = camera.position + camera.forward * _planeDistance;
                rect.rotation = camera.rotation;
                rect.localScale = new Vector3(scale, scale, scale);
            }
            else
            {
                rect.position = new Vector3(Screen.Width * 0.5f, Screen.height * 0.5f, 0f);
                rect.rotation = Quaternion.identity;
                rect.localScale = Vector3.one;
            }
        }
    }

    /// <summary>Values only; Selectables read <see cref="interactable"/> of the groups above them.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>What would hand a graphic's mesh to the renderer; here only a marker component.</summary>
    public sealed class CanvasRenderer : Component
    {
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The point of <paramref name="rect"/>'s plane under a screen point, in the rect's local
        /// space. With no camera (an overlay canvas) world units are screen pixels.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                direction = Vector3.forward;
            }
            else
            {
                cam.ScreenPointToRay(screenPoint, out origin, out direction);
            }
            Vector3 normal = rect.rotation * Vector3.forward;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Abs(along) < 1e-6f)
                return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / along;
            Vector3 hit = origin + direction * distance;
            localPoint = rect.InverseTransformPoint(hit);
            return true;
        }
    }
}
