using UnityEngine;

/// <summary>
/// The sharpening minigame: a cursor turns round the wheel, speeding up from rest, over green zones
/// spread evenly round it, each with a yellow margin either side; the rest is red. Holding while
/// the cursor is in an unsharpened green zone sharpens it until it has been held the required
/// time. Letting go there, even for a moment, is a missed green (once a pass); holding in red is a
/// mistake that costs quality for as long as it is held. Yellow and sharpened zones count for
/// nothing.
/// </summary>
public sealed class GrindstoneMinigameState
{
    public enum Zone
    {
        Red,
        Yellow,
        Green
    }

    private readonly float[] holdTimes;
    private float elapsed;
    private int missedZone = -1;
    private bool wasHeldInRed;

    public GrindstoneMinigameState(GrindstoneMinigameSettings settings)
    {
        Settings = settings;
        holdTimes = new float[settings.GreenZoneCount];
        UpdateZone();
    }

    public GrindstoneMinigameSettings Settings { get; }
    /// <summary>
    /// Degrees, 0..360; the run starts at 0, in red between the last zone and the first.
    /// </summary>
    public float Angle { get; private set; }
    public Zone CurrentZone { get; private set; }
    /// <summary>
    /// The zone whose sector of the wheel holds the cursor.
    /// </summary>
    public int ZoneIndex { get; private set; }
    public bool IsGrinding { get; private set; }
    public float QualityScore { get; private set; } = 1f;
    public int MistakeCount => MissedGreenCount + RedMistakeCount;
    public int MissedGreenCount { get; private set; }
    public int RedMistakeCount { get; private set; }
    public int ZoneCount => holdTimes.Length;

    public int SharpenedZoneCount
    {
        get
        {
            int count = 0;
            foreach (float holdTime in holdTimes)
            {
                if (holdTime >= Settings.RequiredGreenHoldTime)
                    count++;
            }

            return count;
        }
    }

    public bool IsComplete => SharpenedZoneCount == holdTimes.Length;

    public float GetZoneCenter(int index) => (index + 0.5f) * 360f / holdTimes.Length;

    public void Advance(float deltaTime, bool held)
    {
        if (IsComplete)
            return;

        elapsed += deltaTime;
        Angle = Mathf.Repeat(Angle + Settings.GetCursorSpeed(elapsed) * deltaTime, 360f);
        UpdateZone();
        IsGrinding = held && CurrentZone == Zone.Green;

        if (CurrentZone != Zone.Green)
            missedZone = -1;
        else if (held)
            holdTimes[ZoneIndex] += deltaTime;
        else if (missedZone != ZoneIndex)
        {
            missedZone = ZoneIndex;
            MissedGreenCount++;
            QualityScore = Settings.ApplyMissedGreenPenalty(QualityScore);
        }

        bool heldInRed = held && CurrentZone == Zone.Red;
        if (heldInRed)
        {
            if (!wasHeldInRed)
                RedMistakeCount++;

            QualityScore = Settings.ApplyRedPenalty(QualityScore, deltaTime, !wasHeldInRed);
        }

        wasHeldInRed = heldInRed;
    }

    private void UpdateZone()
    {
        ZoneIndex = Mathf.FloorToInt(Angle * holdTimes.Length / 360f) % holdTimes.Length;
        float offset = Mathf.Abs(Angle - GetZoneCenter(ZoneIndex));
        float halfGreen = Settings.GreenZoneWidth / 2f;
        bool sharpened = holdTimes[ZoneIndex] >= Settings.RequiredGreenHoldTime;

        CurrentZone = offset <= halfGreen && !sharpened ? Zone.Green
            : offset <= halfGreen + Settings.YellowToleranceWidth ? Zone.Yellow
            : Zone.Red;
    }
}
