/*
 * Gives a one-time reward on first interaction: 50 money, the lantern, a quest sound and a
 * dialogue line. After that it stops being interactable.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

using Core.Foundation;
using Core.Infrastructure.Foundation;
using GamePlay;
using GamePlay.Interaction;

public class Barrel : MonoBehaviour, IInteractable
{
    private bool rewarded;

    public bool IsInteractable => !rewarded;
    public string InteractionPrompt => "Бочка";

    public bool Interact(GameObject interactor)
    {
        if (rewarded) return true;

        // Set before the reward calls, so later interactions return early and IsInteractable
        // becomes false.
        rewarded = true;
        ForgeManager.I.Money += 50;
        CharacterActions.I.GiveLantern();
        SoundManager.I.PlaySound(SoundID.Quest);
        DialogueService.I.Say(
            Actor.Oakling,
            "Ага, фонарь Бродача. И 50 монет. Кажется, эта бочка честнее моего начальника.").Forget();
        return true;
    }
}
