using Core.Infrastructure.Foundation;
using GamePlay.Interaction;
using UnityEngine;

/// <summary>
/// Storage shelves in the forge: they open the storage window, available only while it isn't
/// already open.
/// </summary>
[DisallowMultipleComponent]
public sealed class Shelfs : MonoBehaviour, IInteractable
{
    public bool IsInteractable => Singleton<StorageUI>.I != null && !Singleton<StorageUI>.I.IsOpen;

    public string InteractionPrompt => "Открыть склад";

    public bool Interact(GameObject interactor)
    {
        return IsInteractable && Singleton<StorageUI>.I.Open(this);
    }

    /// <summary>
    /// Closes the window when the shelves are disabled, so no open UI points at inactive shelves.
    /// </summary>
    void OnDisable()
    {
        if (Singleton<StorageUI>.I != null)
            Singleton<StorageUI>.I.Close(this);
    }
}
