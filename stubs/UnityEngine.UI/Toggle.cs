// Stand-in for UnityEngine.UI.Toggle (Unity UI package): isOn with onValueChanged; Submit flips it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a different value fires onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (notify)
                onValueChanged.Invoke(value);
        }

        /// <summary>Flips the toggle when it is active and interactable; the player sees its new mark.</summary>
        internal override void OnSubmit()
        {
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            isOn = !isOn;
            StandIn.Engine.Print($"[toggle] {name}: {(isOn ? "on" : "off")}");
        }
    }
}
