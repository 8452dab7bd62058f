using UnityEngine;

/// <summary>
/// The smelting oven: a forge station whose result's quality comes from the bellows minigame that
/// runs in OvenUI.
/// </summary>
[DisallowMultipleComponent]
public class Oven : ForgeStation
{
    [SerializeField] private OvenMinigameSettings minigameSettings;

    public OvenMinigameSettings MinigameSettings => minigameSettings;
    /// <summary>
    /// A busy oven stays usable: using it returns to its smelt.
    /// </summary>
    public override bool IsInteractable => OvenUI.I != null;
    public override string InteractionPrompt => IsBusy ? "Вернуться к плавке" : "Использовать печь";
    protected override CraftStation Station => CraftStation.Oven;

    public override bool Interact(GameObject interactor)
    {
        return IsInteractable && OvenUI.I.Open(this);
    }

    private void OnDisable()
    {
        if (OvenUI.I != null)
            OvenUI.I.Close(this);
    }

    public bool CompleteSmelting(float qualityScore)
    {
        return CompleteCraft(qualityScore);
    }
}
