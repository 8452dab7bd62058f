/// <summary>
/// Input device families: keyboard and mouse, Xbox, PlayStation, or a generic gamepad.
/// </summary>
public enum InputDeviceFamily
{
    KeyboardMouse,
    Xbox,
    PlayStation,
    GenericGamepad
}
