using UnityEngine;

/// <summary>
/// The workbench, built from the drafting table: assembles goods from finished parts. Its fields
/// tune the assembly minigame that WorkbenchUI runs (widths and speeds in bar lengths).
/// </summary>
[DisallowMultipleComponent]
public class Workbench : ForgeStation
{
    [Header("Assembly")]
    [SerializeField, Min(0.1f)] private float assemblyDuration = 5f;
    [SerializeField, Range(0.05f, 0.8f)] private float goldenAreaWidth = 0.2f;
    [SerializeField, Min(0f)] private float goldenAreaSpeed = 0.2f;
    [SerializeField, Min(0f)] private float markerSpeed = 0.5f;
    [SerializeField, Min(0f)] private float qualityLossPerSecond = 0.3f;

    public override bool IsInteractable => !IsBusy && WorkbenchUI.I != null;
    public override string InteractionPrompt => "Использовать верстак";
    protected override CraftStation Station => CraftStation.Workbench;

    public WorkbenchMinigameState CreateMinigame()
    {
        return new WorkbenchMinigameState(assemblyDuration, goldenAreaWidth, goldenAreaSpeed, markerSpeed, qualityLossPerSecond);
    }

    public override bool Interact(GameObject interactor)
    {
        return IsInteractable && WorkbenchUI.I.Open(this);
    }

    private void OnDisable()
    {
        if (WorkbenchUI.I != null)
            WorkbenchUI.I.Close(this);
    }
}
