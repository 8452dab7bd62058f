using System;
using Core.Infrastructure.Foundation;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Tracks the device family the player used last, so prompts show that device's button icons.
/// </summary>
public class InputIconService : Singleton<InputIconService>
{
    /// <summary>
    /// Stick travel below this does not count as using the gamepad.
    /// </summary>
    private const float StickDeadZone = 0.5f;

    [SerializeField] private TMP_SpriteAsset keyboardMouseIcons;
    [SerializeField] private TMP_SpriteAsset xboxIcons;
    [SerializeField] private TMP_SpriteAsset playStationIcons;
    [SerializeField] private TMP_SpriteAsset genericGamepadIcons;

    /// <summary>
    /// Raised when the player switches to another device family.
    /// </summary>
    public static event Action IconsChanged;

    public InputDeviceFamily Family { get; private set; }

    public TMP_SpriteAsset CurrentSpriteAsset => Family switch
    {
        InputDeviceFamily.Xbox => xboxIcons,
        InputDeviceFamily.PlayStation => playStationIcons,
        InputDeviceFamily.GenericGamepad => genericGamepadIcons,
        _ => keyboardMouseIcons
    };

    private void Update()
    {
        InputDeviceFamily family = Family;
        Keyboard keyboard = Keyboard.current;
        Gamepad pad = Gamepad.current;

        if (keyboard != null && keyboard.anyKey.wasPressedThisFrame)
            family = InputDeviceFamily.KeyboardMouse;
        else if (pad != null && WasUsed(pad))
            family = FamilyOf(pad);

        if (family == Family)
            return;

        Family = family;
        IconsChanged?.Invoke();
    }

    private static bool WasUsed(Gamepad pad)
    {
        return pad.buttonSouth.wasPressedThisFrame || pad.buttonEast.wasPressedThisFrame
            || pad.buttonWest.wasPressedThisFrame || pad.buttonNorth.wasPressedThisFrame
            || pad.leftShoulder.wasPressedThisFrame || pad.rightShoulder.wasPressedThisFrame
            || pad.leftTrigger.wasPressedThisFrame || pad.rightTrigger.wasPressedThisFrame
            || pad.startButton.wasPressedThisFrame || pad.selectButton.wasPressedThisFrame
            || pad.leftStickButton.wasPressedThisFrame || pad.rightStickButton.wasPressedThisFrame
            || pad.dpad.ReadValue() != Vector2.zero
            || pad.leftStick.ReadValue().magnitude > StickDeadZone
            || pad.rightStick.ReadValue().magnitude > StickDeadZone;
    }

    /// <summary>
    /// The input system gives each controller make its own Gamepad subclass (XInputController,
    /// DualShock4GamepadHID, DualSenseGamepadHID...); any other pad gets the generic icons.
    /// </summary>
    private static InputDeviceFamily FamilyOf(Gamepad pad)
    {
        string layout = pad.GetType().Name;

        if (layout.Contains("XInput") || layout.Contains("Xbox"))
            return InputDeviceFamily.Xbox;

        if (layout.Contains("DualShock") || layout.Contains("DualSense"))
            return InputDeviceFamily.PlayStation;

        return InputDeviceFamily.GenericGamepad;
    }
}
