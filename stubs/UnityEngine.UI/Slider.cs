// Stand-in for UnityEngine.UI.Slider (Unity UI package): a clamped value with onValueChanged;
// Left/Right while selected step it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;

        SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        /// <summary>Clamped to [minValue, maxValue] (rounded with wholeNumbers); a change fires onValueChanged.</summary>
        public float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>
        /// This stub only stores the clamped value and fires onValueChanged; the Unity Slider also
        /// moves its fill and handle rects to match, and no such visuals exist here.
        /// </summary>
        void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
                clamped = Mathf.Round(clamped);
            if (m_Value == clamped)
                return;
            m_Value = clamped;
            if (notify)
                m_OnValueChanged.Invoke(clamped);
        }

        /// <summary>Left/Right step the value (1 with wholeNumbers, else a tenth of the range); Up/Down navigate.</summary>
        internal override void OnMove(Vector2 direction)
        {
            if (direction.x == 0f || !isActiveAndEnabled || !IsInteractable())
            {
                base.OnMove(direction);
                return;
            }
            float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
            Set(value + Math.Sign(direction.x) * step, true);
        }
    }
}
