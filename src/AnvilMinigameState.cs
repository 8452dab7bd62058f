using UnityEngine;

/// <summary>
/// The forging minigame: a marker sweeps the bar (0..1) back and forth, and each strike on the
/// target is a hit scored by its precision, 1 at the target's centre down to 0.5 at its edge, after
/// which the target moves on; a strike beside it is a miss. The quality is the hits' mean precision
/// less a penalty per miss.
/// </summary>
public sealed class AnvilMinigameState
{
    private readonly float markerSpeed;
    private readonly float missPenalty;
    private float precisionTotal;
    private float direction = 1f;

    public AnvilMinigameState(int requiredHits, float markerSpeed, float targetWidth, float missPenalty)
    {
        RequiredHits = Mathf.Max(1, requiredHits);
        this.markerSpeed = markerSpeed;
        TargetWidth = targetWidth;
        this.missPenalty = missPenalty;
        TargetCenter = 0.5f;
    }

    public int RequiredHits { get; }
    public int HitCount { get; private set; }
    public int MissCount { get; private set; }
    public float Marker { get; private set; }
    public float TargetCenter { get; private set; }
    public float TargetWidth { get; }
    public bool IsOnTarget => Mathf.Abs(Marker - TargetCenter) <= TargetWidth / 2f;
    public bool IsComplete => HitCount >= RequiredHits;
    public float QualityScore => Mathf.Clamp01((HitCount > 0 ? precisionTotal / HitCount : 1f) - MissCount * missPenalty);

    public void Advance(float deltaTime)
    {
        if (IsComplete)
            return;

        // The marker turns back at either end of the bar.
        Marker += direction * markerSpeed * deltaTime;
        if (Marker >= 1f || Marker <= 0f)
        {
            Marker = Marker >= 1f ? 2f - Marker : -Marker;
            direction = -direction;
        }
    }

    /// <summary>
    /// Returns whether the strike hit the target.
    /// </summary>
    public bool Strike()
    {
        if (IsComplete)
            return false;

        if (!IsOnTarget)
        {
            MissCount++;
            return false;
        }

        float halfWidth = TargetWidth / 2f;
        precisionTotal += 1f - 0.5f * Mathf.Abs(Marker - TargetCenter) / halfWidth;
        HitCount++;
        // Steps of the golden ratio spread the targets along the bar without two in a row close
        // together.
        TargetCenter = Mathf.Lerp(halfWidth, 1f - halfWidth, Mathf.Repeat(0.5f + HitCount * 0.618f, 1f));
        return true;
    }
}
