// Stand-in for UnityEngine.UI.Selectable and Navigation (Unity UI package): what the EventSystem
// stand-in selects, moves between (the engine's automatic navigation) and submits.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3
        }

        public Mode mode { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        /// <summary>Every enabled Selectable: the candidates of automatic navigation.</summary>
        static readonly List<Selectable> s_Enabled = new List<Selectable>();

        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        [SerializeField] Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] bool m_Interactable = true;

        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        public Transition transition
        {
            get => m_Transition;
            set => m_Transition = value;
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        /// <summary>Turning it off while selected clears the selection, as in the engine.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                EventSystem system = EventSystem.current;
                if (!value && system != null && system.currentSelectedGameObject == gameObject)
                    system.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable itself and not inside a CanvasGroup that is not.</summary>
        public bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                        return false;
                }
            }
            return true;
        }

        /// <summary>Makes this the EventSystem's selected object.</summary>
        public void Select()
        {
            EventSystem system = EventSystem.current;
            if (system != null)
                system.SetSelectedGameObject(gameObject);
        }

        /// <summary>The enabled, active and interactable Selectable of that name, or null.</summary>
        internal static Selectable FindClickable(string name) =>
            s_Enabled.Find(s => s.name == name && s.isActiveAndEnabled && s.IsInteractable());

        void OnEnable() => s_Enabled.Add(this);

        void OnDisable() => s_Enabled.Remove(this);

        /// <summary>A navigation move while selected: selects the nearest Selectable that way.</summary>
        internal virtual void OnMove(Vector2 direction)
        {
            bool horizontal = direction.y == 0f;
            Navigation.Mode needed = horizontal ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical;
            if ((m_Navigation.mode & needed) == 0)
                return;
            Selectable next = FindSelectable(direction);
            if (next != null)
                next.Select();
        }

        /// <summary>A Submit press while selected.</summary>
        internal virtual void OnSubmit()
        {
        }

        /// <summary>
        /// The engine's automatic navigation: among the other enabled, interactable Selectables, the
        /// one whose centre lies in <paramref name="direction"/> from this rect's edge, scored by
        /// dot / squared distance.
        /// </summary>
        Selectable FindSelectable(Vector2 direction)
        {
            Vector3 dir = new Vector3(direction.x, direction.y, 0f).normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 origin = transform.TransformPoint(PointOnRectEdge(transform as RectTransform, localDir));
            float bestScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (Selectable candidate in s_Enabled)
            {
                if (candidate == this || candidate == null || !candidate.IsInteractable() || candidate.m_Navigation.mode == Navigation.Mode.None)
                    continue;
                var candidateRect = candidate.transform as RectTransform;
                Vector3 center = candidateRect != null ? (Vector3)candidateRect.rect.center : Vector3.zero;
                Vector3 toCandidate = candidate.transform.TransformPoint(center) - origin;
                float dot = Vector3.Dot(dir, toCandidate);
                if (dot <= 0f)
                    continue;
                float score = dot / toCandidate.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        static Vector3 PointOnRectEdge(RectTransform rect, Vector2 direction)
        {
            if (rect == null)
                return Vector3.zero;
            if (direction != Vector2.zero)
                direction /= Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
            Rect r = rect.rect;
            return r.center + Vector2.Scale(r.size, direction * 0.5f);
        }
    }
}
