/*
 * Runs the second cutscene. It blocks input, unlocks equipment upgrades and plays Longbeard's
 * explanation, then returns input. After that it brings the lumberjack to the order counter. The
 * counter is highlighted only until the lumberjack's own cutscene is playing or finished. The code
 * then waits for that cutscene to finish and releases the customer without awaiting it.
 */
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;

/// <summary>
/// Вторая катсцена:
/// объясняет снаряжение и вводит первого дровосека.
/// </summary>
public class Task02 : AbstractCutscene
{
    [Header("Customer")]
    [SerializeField] private AbstractCharacter customerLumberjack;

    protected override async UniTask PlayCutscene()
    {
        await PlayIntro();
        // The bool from PlayLumberjackOrder is not used; nothing runs after it.
        await PlayLumberjackOrder();
    }

    private async UniTask PlayIntro()
    {
        PlayerInputController.I.SetBlockInput(true, true);
        CharacterActions.I.Stop();

        // The null-conditional call skips the unlock when no Equipment exists in the scene.
        FindFirstObjectByType<Equipment>()?.UnlockUpgrades();

        await DialogueService.I.Say(
            Actor.Longbeard,
            "Ну чего стоишь? Закончил один заказ — начинай следующий.");

        await DialogueService.I.Say(
            Actor.Longbeard,
            "Если захочешь улучшить кирку или сумку, стойка снаряжения стоит у спуска в шахту. Кирка станет сильнее, а в сумке будет больше места.");

        await DialogueService.I.Say(Actor.Oakling, "У меня будет перерыв?");
        await DialogueService.I.Say(Actor.Longbeard, "Ты отдыхаешь, пока не работаешь!");
        await DialogueService.I.Say(Actor.Longbeard, "<shake>Кстати, кажется, кто-то пришёл.</shake>");

        PlayerInputController.I.SetBlockInput(false, true);
    }

    private async UniTask<bool> PlayLumberjackOrder()
    {
        // Both the missing-customer case and a refused customer end the cutscene with no further
        // action.
        if (customerLumberjack == null) return false;

        if (!await OrderCounter.I.ReceiveCustomer(customerLumberjack))
        {
            return false;
        }

        using (TutorialObjectHighlight.Show(OrderCounter.I))
        {
            await UniTask.WaitUntil(() =>
                customerLumberjack.CurrentCutscene != null &&
                (customerLumberjack.CurrentCutscene.IsPlaying ||
                 customerLumberjack.CurrentCutscene.IsFinished),
                cancellationToken: destroyCancellationToken);
        }

        // Both waits throw a cancellation when this object is destroyed.
        await UniTask.WaitUntil(() =>
            customerLumberjack.CurrentCutscene != null &&
            customerLumberjack.CurrentCutscene.IsFinished,
            cancellationToken: destroyCancellationToken);

        // Release is not awaited, so PlayCutscene can finish while the customer is still leaving.
        OrderCounter.I.ReleaseCustomer(customerLumberjack).Forget();
        return true;
    }
}
