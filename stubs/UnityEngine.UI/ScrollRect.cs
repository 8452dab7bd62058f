// Stand-in for UnityEngine.UI.ScrollRect (Unity UI package): the content and viewport rects and the
// vertical scroll position they give; there is no dragging or inertia.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        /// <summary>
        /// 0 shows the bottom of the content, 1 its top. Setting it moves the content vertically; a
        /// content no taller than the view cannot scroll.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get
            {
                if (!VerticalExtents(out float viewMin, out float contentMin, out float hidden))
                    return 0f;
                if (hidden <= 0f)
                    return viewMin > contentMin ? 1f : 0f;
                return (viewMin - contentMin) / hidden;
            }
            set
            {
                if (!VerticalExtents(out float viewMin, out float contentMin, out float hidden))
                    return;
                float targetMin = viewMin - value * Mathf.Max(0f, hidden);
                Vector3 local = m_Content.localPosition;
                float parentScale = m_Content.parent != null ? m_Content.parent.lossyScale.y : 1f;
                float viewScale = ViewRect.lossyScale.y;
                float delta = (targetMin - contentMin) * (parentScale == 0f ? 1f : viewScale / parentScale);
                m_Content.localPosition = new Vector3(local.x, local.y + delta, local.z);
            }
        }

        /// <summary>Stops scrolling inertia; the stand-in has none, so nothing keeps moving.</summary>
        public void StopMovement()
        {
        }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>The view's and the content's bottom edges and the content's overhang, in the view's space.</summary>
        bool VerticalExtents(out float viewMin, out float contentMin, out float hidden)
        {
            viewMin = contentMin = hidden = 0f;
            if (m_Content == null)
                return false;
            RectTransform view = ViewRect;
            Rect viewRect = view.rect;
            Rect contentRect = m_Content.rect;
            float bottom = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(0f, contentRect.yMin, 0f))).y;
            float top = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(0f, contentRect.yMax, 0f))).y;
            viewMin = viewRect.yMin;
            contentMin = Mathf.Min(bottom, top);
            hidden = Mathf.Abs(top - bottom) - viewRect.height;
            return true;
        }
    }
}
