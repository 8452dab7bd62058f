/*
 * Interactable that opens the ConstructionUI singleton for itself. It is usable only while that UI
 * exists and is not already open, and it asks the UI to close for this table when the table is
 * disabled, so the panel cannot outlive its source.
 */
using Core.Infrastructure.Foundation;
using GamePlay.Interaction;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class DraftingTable : MonoBehaviour, IInteractable
{
    public bool IsInteractable => Singleton<ConstructionUI>.I != null && !Singleton<ConstructionUI>.I.IsOpen;

    public string InteractionPrompt => "Открыть чертёжный стол";

    public bool Interact(GameObject interactor)
    {
        return IsInteractable && Singleton<ConstructionUI>.I.Open(this, interactor);
    }

    void OnDisable()
    {
        if (Singleton<ConstructionUI>.I != null)
            Singleton<ConstructionUI>.I.Close(this);
    }
}
