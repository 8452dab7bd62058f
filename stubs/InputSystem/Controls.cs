// Stand-in for UnityEngine.InputSystem.Controls (Unity Input System package): button, key, d-pad and
// stick controls whose state StandIn.InputHost sets at the start of every frame.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A control that is either held or not; the previous frame's state gives the edges.</summary>
    public class ButtonControl
    {
        bool _pressed;
        bool _pressedLastFrame;

        internal ButtonControl(string name)
        {
            Name = name;
        }

        /// <summary>The control's name as the input system names it, e.g. "space" or "buttonSouth".</summary>
        internal string Name { get; }

        public bool isPressed => _pressed;

        /// <summary>True on the one frame the control went from released to held.</summary>
        public bool wasPressedThisFrame => _pressed && !_pressedLastFrame;

        /// <summary>True on the one frame the control went from held to released.</summary>
        public bool wasReleasedThisFrame => !_pressed && _pressedLastFrame;

        public float ReadValue() => _pressed ? 1f : 0f;

        /// <summary>Starts a new frame: the current state becomes the previous one.</summary>
        internal void Advance(bool pressed)
        {
            _pressedLastFrame = _pressed;
            _pressed = pressed;
        }

        internal void Clear()
        {
            _pressed = false;
            _pressedLastFrame = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name) : base(name)
        {
        }
    }

    /// <summary>Held while any key of the keyboard is held.</summary>
    public class AnyKeyControl : ButtonControl
    {
        internal AnyKeyControl() : base("anyKey")
        {
        }
    }

    /// <summary>Four directional buttons read together as a 2D vector.</summary>
    public abstract class Vector2Control
    {
        internal Vector2Control(string name)
        {
            up = new ButtonControl(name + "/up");
            down = new ButtonControl(name + "/down");
            left = new ButtonControl(name + "/left");
            right = new ButtonControl(name + "/right");
        }

        public ButtonControl up { get; }

        public ButtonControl down { get; }

        public ButtonControl left { get; }

        public ButtonControl right { get; }

        /// <summary>The held directions as a vector; a diagonal is normalized to length 1.</summary>
        public Vector2 ReadValue()
        {
            var value = new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
            return value.sqrMagnitude > 1f ? value.normalized : value;
        }

        internal ButtonControl[] Buttons => new[] { up, down, left, right };
    }

    public class DpadControl : Vector2Control
    {
        internal DpadControl(string name) : base(name)
        {
        }
    }

    public class StickControl : Vector2Control
    {
        internal StickControl(string name) : base(name)
        {
        }
    }
}
