using UnityEngine;

/// <summary>
/// The grindstone, built from the drafting table: sharpens blades. Its fields tune the sharpening
/// minigame that GrindstoneUI runs (angles in degrees, speed in degrees per second).
/// </summary>
[DisallowMultipleComponent]
public class Grindstone : ForgeStation
{
    [Header("Sharpening")]
    [SerializeField, Min(1)] private int greenZoneCount = 3;
    [SerializeField] private float greenZoneWidth = 40f;
    [SerializeField] private float yellowToleranceWidth = 12f;
    [SerializeField] private float cursorSpeed = 90f;
    [SerializeField] private float cursorAccelerationDuration = 1.5f;
    [SerializeField] private float requiredGreenHoldTime = 0.8f;
    [SerializeField] private float missedGreenPenalty = 0.1f;
    [SerializeField] private float redMistakePenalty = 0.1f;
    [SerializeField] private float redQualityLossPerSecond = 0.2f;

    public GrindstoneMinigameSettings MinigameSettings => new GrindstoneMinigameSettings(greenZoneCount,
        greenZoneWidth, yellowToleranceWidth, cursorSpeed, cursorAccelerationDuration, requiredGreenHoldTime,
        missedGreenPenalty, redMistakePenalty, redQualityLossPerSecond);
    /// <summary>
    /// The mistakes of the last sharpening put into storage.
    /// </summary>
    public int LastMistakeCount { get; private set; }
    public override bool IsInteractable => !IsBusy && GrindstoneUI.I != null;
    public override string InteractionPrompt => "Использовать точильный круг";
    protected override CraftStation Station => CraftStation.Grindstone;

    public override bool Interact(GameObject interactor)
    {
        return IsInteractable && GrindstoneUI.I.Open(this);
    }

    private void OnDisable()
    {
        if (GrindstoneUI.I != null)
            GrindstoneUI.I.Close(this);
    }

    public bool CompleteSharpening(float qualityScore, int mistakeCount)
    {
        if (!CompleteCraft(qualityScore))
            return false;

        LastMistakeCount = mistakeCount;
        return true;
    }
}
