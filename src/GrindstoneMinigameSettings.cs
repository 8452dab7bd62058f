/*
 * Immutable grindstone minigame tuning whose constructor clamps every input, plus helpers for
 * cursor acceleration and quality penalties; each penalty helper returns a score in 0..1.
 */
using UnityEngine;

public readonly struct GrindstoneMinigameSettings
{
    public int GreenZoneCount { get; }
    public float GreenZoneWidth { get; }
    public float YellowToleranceWidth { get; }
    public float CursorSpeed { get; }
    public float CursorAccelerationDuration { get; }
    public float RequiredGreenHoldTime { get; }
    public float MissedGreenPenalty { get; }
    public float RedMistakePenalty { get; }
    public float RedQualityLossPerSecond { get; }

    public GrindstoneMinigameSettings(int greenZoneCount,
        float greenZoneWidth,
        float yellowToleranceWidth,
        float cursorSpeed,
        float cursorAccelerationDuration,
        float requiredGreenHoldTime,
        float missedGreenPenalty,
        float redMistakePenalty,
        float redQualityLossPerSecond)
    {
        GreenZoneCount = Mathf.Clamp(greenZoneCount, 1, 8);
        YellowToleranceWidth = Mathf.Clamp(yellowToleranceWidth, 0f, 45f);
        // Arc left per zone after both yellow margins and a 2° gap: 4 zones with tolerance 10 give
        // 90 - 20 - 2 = 68, so width is clamped to 5..68; 8 zones with tolerance 45 give a
        // negative arc, and the width becomes exactly 5.
        float usableArc = 360f / GreenZoneCount - YellowToleranceWidth * 2f - 2f;
        GreenZoneWidth = Mathf.Clamp(greenZoneWidth, 5f, Mathf.Max(5f, usableArc));
        CursorSpeed = Mathf.Max(10f, cursorSpeed);
        CursorAccelerationDuration = Mathf.Max(0f, cursorAccelerationDuration);
        RequiredGreenHoldTime = Mathf.Max(0.5f, requiredGreenHoldTime);
        MissedGreenPenalty = Mathf.Clamp01(missedGreenPenalty);
        RedMistakePenalty = Mathf.Clamp01(redMistakePenalty);
        RedQualityLossPerSecond = Mathf.Clamp01(redQualityLossPerSecond);
    }

    public float ApplyMissedGreenPenalty(float qualityScore)
    {
        return Mathf.Clamp01(qualityScore - MissedGreenPenalty);
    }

    public float GetCursorSpeed(float accelerationElapsed)
    {
        if (CursorAccelerationDuration <= 0f)
        {
            return CursorSpeed;
        }

        // Linear ramp from 0: speed 200 with duration 0.5 gives 100 at 0.25 s elapsed and 200 from
        // 0.5 s on.
        return CursorSpeed * Mathf.Clamp01(accelerationElapsed / CursorAccelerationDuration);
    }

    /// <summary>
    /// The one-off mistake penalty applies only on a new mistake, while the per-second loss applies
    /// every call; a negative deltaTime counts as zero.
    /// </summary>
    public float ApplyRedPenalty(float qualityScore, float deltaTime, bool isNewMistake)
    {
        float immediatePenalty = isNewMistake ? RedMistakePenalty : 0f;
        return Mathf.Clamp01(qualityScore - immediatePenalty -
            RedQualityLossPerSecond * Mathf.Max(0f, deltaTime));
    }
}
