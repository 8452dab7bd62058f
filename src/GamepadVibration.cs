using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Short gamepad rumbles for game events; the on/off setting is kept in PlayerPrefs.
/// </summary>
public static class GamepadVibration
{
    private const string EnabledKey = "gamepad_vibration";

    /// <summary>
    /// Each pulse gets a number, so an older pulse ending does not stop a newer one.
    /// </summary>
    private static int pulseId;

    public static bool Enabled => PlayerPrefs.GetInt(EnabledKey, 1) != 0;

    public static void SetEnabled(bool enabled)
    {
        PlayerPrefs.SetInt(EnabledKey, enabled ? 1 : 0);
        PlayerPrefs.Save();
        if (!enabled)
            Gamepad.current?.SetMotorSpeeds(0f, 0f);
    }

    /// <summary>
    /// The pickaxe hit something it cannot break.
    /// </summary>
    public static void PlayBlockedPickaxeImpact() => Pulse(0.6f, 0.2f, 0.12f);

    public static void PlayBreakableBlockImpact() => Pulse(0.25f, 0.45f, 0.08f);

    public static void PlayPickaxeImpact() => Pulse(0.15f, 0.3f, 0.06f);

    public static void PlayBlockMined() => Pulse(0.45f, 0.7f, 0.15f);

    public static void PlayInventoryFull() => Pulse(0.8f, 0.3f, 0.25f);

    /// <param name="strength">0..1</param>
    public static void PlayMinigameShake(float strength, float duration)
    {
        strength = Mathf.Clamp01(strength);
        Pulse(strength * 0.7f, strength, duration);
    }

    private static void Pulse(float low, float high, float duration)
    {
        Gamepad gamepad = Gamepad.current;
        if (!Enabled || gamepad == null || duration <= 0f)
            return;

        gamepad.SetMotorSpeeds(low, high);
        StopAfter(gamepad, ++pulseId, duration).Forget();
    }

    private static async UniTaskVoid StopAfter(Gamepad gamepad, int id, float duration)
    {
        await UniTask.Delay((int)(duration * 1000f), ignoreTimeScale: true);
        if (id == pulseId)
            gamepad.SetMotorSpeeds(0f, 0f);
    }
}
