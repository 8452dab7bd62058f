/*
 * Reads each game action directly from the current keyboard and gamepad, by checking a fixed list
 * of controls. Edge reads use wasPressedThisFrame and hold reads use isPressed; both fold to 0 or
 * 1, so opposite directions cancel by subtraction. Confirm, cancel, primary action and any-button
 * each keep a consumed flag, which BeginFrame clears on the first such read of a new frame. Once a
 * Consume call has run, that action reads as not pressed for the rest of the frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// The game's actions read from the keyboard and the gamepad. A consumed press is gone for every
/// later reader in the same frame, so one key press cannot act twice.
/// </summary>
public static class InputS
{
    /// <summary>
    /// Held stick values below this count as released.
    /// </summary>
    private const float StickDeadZone = 0.5f;

    /// <summary>
    /// Starts at -1 so the first consuming read always clears the flags, whatever Time.frameCount
    /// is.
    /// </summary>
    private static int consumedFrame = -1;
    private static bool anyConsumed;
    private static bool cancelConsumed;
    private static bool confirmConsumed;
    private static bool primaryConsumed;

    private static Keyboard Keys => Keyboard.current;
    private static Gamepad Pad => Gamepad.current;

    public static float GetHorizontalMovement()
    {
        // Keys win over the pad. Holding both A and D gives 1 - 1 = 0, which falls through to the
        // pad as if no key were held.
        float keys = KeyAxis(Keys?.aKey, Keys?.leftArrowKey, Keys?.dKey, Keys?.rightArrowKey);
        if (keys != 0f)
            return keys;

        if (Pad == null)
            return 0f;

        float dpad = Pad.dpad.ReadValue().x;
        // The D-pad beats the stick. The stick's x comes back unfiltered, for example 0.3, so
        // small drift reaches callers of this method.
        return dpad != 0f ? dpad : Pad.leftStick.ReadValue().x;
    }

    public static float GetHorizontalMovementRaw()
    {
        float value = GetHorizontalMovement();
        // Snaps to -1, 0 or 1: a stick at 0.3 gives 0, and at -0.7 gives -1.
        return Mathf.Abs(value) < StickDeadZone ? 0f : Mathf.Sign(value);
    }

    public static float GetVerticalMovementRaw()
    {
        float value = KeyAxis(Keys?.sKey, Keys?.downArrowKey, Keys?.wKey, Keys?.upArrowKey);
        // Same order as horizontal (keys, then D-pad, then stick), with the same dead zone.
        if (value == 0f && Pad != null)
        {
            float dpad = Pad.dpad.ReadValue().y;
            value = dpad != 0f ? dpad : Pad.leftStick.ReadValue().y;
        }

        return Mathf.Abs(value) < StickDeadZone ? 0f : Mathf.Sign(value);
    }

    public static Vector2Int GetPressedNavigationDirection()
    {
        // With no gamepad, Pad?.dpad.right is null and Pressed skips it. Right and left pressed in
        // the same frame cancel to 0.
        int x = Pressed(Keys?.rightArrowKey, Keys?.dKey, Pad?.dpad.right, Pad?.leftStick.right)
            - Pressed(Keys?.leftArrowKey, Keys?.aKey, Pad?.dpad.left, Pad?.leftStick.left);
        int y = Pressed(Keys?.upArrowKey, Keys?.wKey, Pad?.dpad.up, Pad?.leftStick.up)
            - Pressed(Keys?.downArrowKey, Keys?.sKey, Pad?.dpad.down, Pad?.leftStick.down);
        return new Vector2Int(x, y);
    }

    public static Vector2Int GetHeldNavigationDirection()
    {
        int x = Held(Keys?.rightArrowKey, Keys?.dKey, Pad?.dpad.right, Pad?.leftStick.right)
            - Held(Keys?.leftArrowKey, Keys?.aKey, Pad?.dpad.left, Pad?.leftStick.left);
        int y = Held(Keys?.upArrowKey, Keys?.wKey, Pad?.dpad.up, Pad?.leftStick.up)
            - Held(Keys?.downArrowKey, Keys?.sKey, Pad?.dpad.down, Pad?.leftStick.down);
        return new Vector2Int(x, y);
    }

    public static bool WasJumpPressed() => Pressed(Keys?.spaceKey, Pad?.buttonSouth) > 0;

    public static bool WasInteractPressed() => Pressed(Keys?.eKey, Pad?.buttonNorth) > 0;

    /// <summary>
    /// Held in the mine to swing the pickaxe toward the movement direction.
    /// </summary>
    public static bool IsMiningHeld() => Held(Keys?.fKey, Pad?.buttonWest) > 0;

    /// <summary>
    /// Opens storage on the surface; in the mine it picks the next building.
    /// </summary>
    public static bool WasBuildMenuPressed() => Pressed(Keys?.tabKey, Pad?.selectButton) > 0;

    /// <summary>
    /// These share the shoulders with the tab readers. A single shoulder press makes both this and
    /// the matching tab read true in the same frame.
    /// </summary>
    public static bool WasPreviousBuildingPressed() => Pressed(Keys?.zKey, Pad?.leftShoulder) > 0;

    public static bool WasNextBuildingPressed() => Pressed(Keys?.cKey, Pad?.rightShoulder) > 0;

    public static bool WasBuildPressed() => Pressed(Keys?.bKey, Pad?.rightTrigger) > 0;

    public static bool WasRemoveBuildingPressed() => Pressed(Keys?.xKey, Pad?.leftTrigger) > 0;

    public static bool WasTabLeftPressed() => Pressed(Keys?.qKey, Pad?.leftShoulder) > 0;

    public static bool WasTabRightPressed() => Pressed(Keys?.rKey, Pad?.rightShoulder) > 0;

    public static bool IsTimeAccelerationHeld() => Held(Keys?.tKey, Pad?.rightStickButton) > 0;

    /// <summary>
    /// The primary action is the interact or jump key: it starts and pumps minigames.
    /// </summary>
    public static bool IsPrimaryActionHeld() => Held(Keys?.eKey, Keys?.spaceKey, Pad?.buttonSouth, Pad?.buttonNorth) > 0;

    public static bool WasPrimaryActionPressed()
    {
        // Reads without consuming: repeated calls in one frame all see the press until
        // ConsumePrimaryActionPressed takes it.
        BeginFrame();
        return !primaryConsumed && Pressed(Keys?.eKey, Keys?.spaceKey, Pad?.buttonSouth, Pad?.buttonNorth) > 0;
    }

    public static bool ConsumePrimaryActionPressed()
    {
        bool pressed = WasPrimaryActionPressed();
        // Set even when nothing was pressed. That changes nothing, since no new press can appear
        // later in the same frame.
        primaryConsumed = true;
        return pressed;
    }

    public static bool IsConfirmInputActive() => Held(Keys?.enterKey, Keys?.numpadEnterKey, Pad?.buttonSouth) > 0;

    public static bool WasConfirmPressed()
    {
        BeginFrame();
        return !confirmConsumed && Pressed(Keys?.enterKey, Keys?.numpadEnterKey, Pad?.buttonSouth) > 0;
    }

    public static bool ConsumeConfirmPressed()
    {
        bool pressed = WasConfirmPressed();
        confirmConsumed = true;
        return pressed;
    }

    public static bool ConsumeCancelPressed()
    {
        BeginFrame();
        // Cancel has no non-consuming reader, so the first caller each frame takes the press.
        bool pressed = !cancelConsumed && Pressed(Keys?.escapeKey, Keys?.backspaceKey, Pad?.buttonEast) > 0;
        cancelConsumed = true;
        return pressed;
    }

    /// <summary>
    /// Any key or gamepad button pressed this frame, taken once.
    /// </summary>
    public static bool ConsumeAnyButtonPressed()
    {
        BeginFrame();
        // On the pad, shoulders, triggers, D-pad and sticks do not count; on the keyboard, any key
        // does.
        bool pressed = !anyConsumed
            && ((Keys != null && Keys.anyKey.wasPressedThisFrame)
                || Pressed(Pad?.buttonSouth, Pad?.buttonEast, Pad?.buttonWest, Pad?.buttonNorth, Pad?.startButton) > 0);
        anyConsumed = true;
        return pressed;
    }

    /// <summary>
    /// Consumed presses only last for the frame they were taken in.
    /// </summary>
    private static void BeginFrame()
    {
        // Called lazily by each consuming reader, so the flags reset on the first such read of a
        // frame, not at frame start.
        if (consumedFrame == Time.frameCount)
            return;

        consumedFrame = Time.frameCount;
        anyConsumed = false;
        cancelConsumed = false;
        confirmConsumed = false;
        primaryConsumed = false;
    }

    private static float KeyAxis(ButtonControl negative, ButtonControl negativeAlt, ButtonControl positive, ButtonControl positiveAlt)
    {
        return Held(positive, positiveAlt) - Held(negative, negativeAlt);
    }

    /// <summary>
    /// Returns 1 on the first control pressed this frame. Returns 0 when none is, including when
    /// every entry is null because no device is connected.
    /// </summary>
    private static int Pressed(params ButtonControl[] controls)
    {
        foreach (ButtonControl control in controls)
        {
            if (control != null && control.wasPressedThisFrame)
                return 1;
        }

        return 0;
    }

    /// <summary>
    /// Like Pressed but uses isPressed, so it is 1 on every frame the control stays down.
    /// </summary>
    private static int Held(params ButtonControl[] controls)
    {
        foreach (ButtonControl control in controls)
        {
            if (control != null && control.isPressed)
                return 1;
        }

        return 0;
    }
}
