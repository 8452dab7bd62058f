// Stand-in for the Input System's device update (Unity Input System package): the host says which
// controls are held during the next frame, and the engine applies that at the start of the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace StandIn
{
    public static class InputHost
    {
        static readonly Dictionary<string, ButtonControl> s_Controls = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);
        static HashSet<ButtonControl> s_Queued;

        internal static readonly Keyboard Keyboard = new Keyboard();
        internal static readonly Gamepad Gamepad = new Gamepad();

        static InputHost()
        {
            foreach (KeyControl key in Keyboard.Keys)
                s_Controls[key.Name] = key;
            for (Key key = Key.Digit1; key <= Key.Digit0; key++)
                s_Controls["digit" + Keyboard[key].Name] = Keyboard[key];
            foreach (ButtonControl button in Gamepad.Buttons)
                s_Controls[button.Name] = button;
        }

        /// <summary>
        /// Queues the controls held during the next frame, by the names the input system gives them:
        /// keyboard "space", "enter", "escape", "leftArrow", "a", "1" (or "digit1"), "leftShift"...;
        /// gamepad "buttonSouth", "leftShoulder", "start", "dpad/up", "leftStick/left"... A later call
        /// before that frame replaces the set. Throws ArgumentException for an unknown name.
        /// </summary>
        public static void SetPressed(IEnumerable<string> controls)
        {
            var set = new HashSet<ButtonControl>();
            foreach (string name in controls ?? Enumerable.Empty<string>())
            {
                if (name == null || !s_Controls.TryGetValue(name.Trim(), out ButtonControl control))
                    throw new ArgumentException($"Unknown input control '{name}'", nameof(controls));
                set.Add(control);
            }
            s_Queued = set;
        }

        /// <summary>Start of a frame: the queued set is held (nothing if nothing was queued).</summary>
        internal static void ApplyFrame()
        {
            HashSet<ButtonControl> held = s_Queued ?? new HashSet<ButtonControl>();
            s_Queued = null;
            foreach (ButtonControl control in s_Controls.Values.Distinct())
                control.Advance(held.Contains(control));
            Keyboard.anyKey.Advance(Keyboard.Keys.Any(k => k.isPressed));
        }

        /// <summary>Releases every control with no edges, drops the queue and stops the rumble silently.</summary>
        public static void Reset()
        {
            s_Queued = null;
            foreach (ButtonControl control in s_Controls.Values)
                control.Clear();
            Keyboard.anyKey.Clear();
            Gamepad.ClearMotors();
        }
    }
}
