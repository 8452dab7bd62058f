// Stand-in for UnityEngine.InputSystem.Keyboard (Unity Input System package): the one keyboard,
// always connected; its keys hold what StandIn.InputHost set for the current frame.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        internal Keyboard()
        {
            foreach (var (key, name) in KeyNames())
                _keys[key] = new KeyControl(name);
        }

        /// <summary>
        /// Always the one keyboard InputHost created, so it is never null here; in Unity,
        /// Keyboard.current is null when no keyboard device has been added.
        /// </summary>
        public static Keyboard current => StandIn.InputHost.Keyboard;

        /// <summary>
        /// Only the keys that KeyNames yields have a control, so any other Key throws
        /// KeyNotFoundException from the dictionary, unlike Unity, whose keyboard has a control for
        /// every key it supports.
        /// </summary>
        public KeyControl this[Key key] => _keys[key];

        public AnyKeyControl anyKey { get; } = new AnyKeyControl();

        internal IEnumerable<KeyControl> Keys => _keys.Values;

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G];
        public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I];
        public KeyControl jKey => this[Key.J];
        public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl digit0Key => this[Key.Digit0];

        /// <summary>Each key with its control name as the input system names it ("space", "a", "1", "leftArrow").</summary>
        static IEnumerable<(Key, string)> KeyNames()
        {
            yield return (Key.Space, "space");
            yield return (Key.Enter, "enter");
            yield return (Key.Tab, "tab");
            for (Key key = Key.A; key <= Key.Z; key++)
                yield return (key, key.ToString().ToLowerInvariant());
            for (Key key = Key.Digit1; key <= Key.Digit9; key++)
                yield return (key, ((int)(key - Key.Digit1) + 1).ToString());
            yield return (Key.Digit0, "0");
            yield return (Key.LeftShift, "leftShift");
            yield return (Key.RightShift, "rightShift");
            yield return (Key.LeftAlt, "leftAlt");
            yield return (Key.RightAlt, "rightAlt");
            yield return (Key.LeftCtrl, "leftCtrl");
            yield return (Key.RightCtrl, "rightCtrl");
            yield return (Key.Escape, "escape");
            yield return (Key.LeftArrow, "leftArrow");
            yield return (Key.RightArrow, "rightArrow");
            yield return (Key.UpArrow, "upArrow");
            yield return (Key.DownArrow, "downArrow");
            yield return (Key.Backspace, "backspace");
            yield return (Key.NumpadEnter, "numpadEnter");
        }
    }
}
