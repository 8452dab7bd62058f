using UnityEngine;

/// <summary>
/// The assembly minigame: a golden area drifts along the bar (0..1), turning at points spread by
/// the golden ratio, and the marker is steered left and right to stay in it. Time in the area
/// builds the assembly; time outside costs quality, and each slip out is a mistake.
/// </summary>
public sealed class WorkbenchMinigameState
{
    private readonly float areaSpeed;
    private readonly float markerSpeed;
    private readonly float qualityLossPerSecond;
    private float areaTarget;
    private int turnCount;

    public WorkbenchMinigameState(float duration, float areaWidth, float areaSpeed, float markerSpeed, float qualityLossPerSecond)
    {
        Duration = Mathf.Max(0.1f, duration);
        AreaWidth = areaWidth;
        this.areaSpeed = areaSpeed;
        this.markerSpeed = markerSpeed;
        this.qualityLossPerSecond = qualityLossPerSecond;
        Marker = AreaCenter = 0.5f;
        IsInArea = true;
        NextTurn();
    }

    public float Duration { get; }
    public float Progress { get; private set; }
    public float Marker { get; private set; }
    public float AreaCenter { get; private set; }
    public float AreaWidth { get; }
    public bool IsInArea { get; private set; }
    public float TimeOutside { get; private set; }
    public int MistakeCount { get; private set; }
    public float QualityScore { get; private set; } = 1f;
    public bool IsComplete => Progress >= Duration;

    /// <summary>
    /// Direction is -1 to steer left, 1 to steer right, 0 to stay.
    /// </summary>
    public void Advance(float deltaTime, int direction)
    {
        if (IsComplete)
            return;

        Marker = Mathf.Clamp01(Marker + Mathf.Clamp(direction, -1, 1) * markerSpeed * deltaTime);
        AreaCenter = Mathf.MoveTowards(AreaCenter, areaTarget, areaSpeed * deltaTime);
        if (AreaCenter == areaTarget)
            NextTurn();

        bool wasInArea = IsInArea;
        IsInArea = Mathf.Abs(Marker - AreaCenter) <= AreaWidth / 2f;

        if (IsInArea)
        {
            Progress = Mathf.Min(Duration, Progress + deltaTime);
            return;
        }

        if (wasInArea)
            MistakeCount++;

        TimeOutside += deltaTime;
        QualityScore = Mathf.Clamp01(QualityScore - qualityLossPerSecond * deltaTime);
    }

    private void NextTurn()
    {
        turnCount++;
        float halfWidth = AreaWidth / 2f;
        areaTarget = Mathf.Lerp(halfWidth, 1f - halfWidth, Mathf.Repeat(0.5f + turnCount * 0.618f, 1f));
    }
}
