/*
 * Contract for interactable objects: a flag, a prompt text, and Interact, which takes the
 * interacting GameObject and returns a bool.
 */
using UnityEngine;

namespace GamePlay.Interaction
{
    public interface IInteractable
    {
        bool IsInteractable { get; }
        string InteractionPrompt { get; }
        bool Interact(GameObject interactor);
    }
}
