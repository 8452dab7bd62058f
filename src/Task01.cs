/*
 * Runs the first workday cutscene in three steps, each awaited before the next. PlayIntro blocks
 * input and disables the door and counter colliders. It fades in, fast-forwards the day-night
 * clock, walks the character up to Longbeard and back, and hands out ladders and lamps. Only then
 * does it open the order counter and give input back. PlayHorseOrder waits for the horse
 * customer's own cutscene to start and then finish. GiveBootsReward runs only when that wait
 * succeeds, taking input away again for the jump-height reward.
 */
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;

/// <summary>
/// Вводная катсцена первого рабочего дня:
/// объясняет шахту, фонари, кузницу и заказ первой лошади.
/// </summary>
public class Task01 : AbstractCutscene
{
    /// <summary>
    /// Hex colours placed inside rich-text color tags in the dialogue lines: highlight for key
    /// objects, action for what the player should do.
    /// </summary>
    private const string HighlightColor = "#F2C94C";
    private const string ActionColor = "#6FCF97";

    [Header("Morning Intro")]
    [SerializeField] private DayNightController dayNightController;
    /// <summary>
    /// Start and end of the fast-forward; the hour is interpolated linearly from nightStartHour to
    /// workdayStartHour.
    /// </summary>
    [SerializeField, Range(0f, 24f)] private float nightStartHour = 3f;
    [SerializeField, Range(0f, 24f)] private float workdayStartHour = 7f;
    /// <summary>
    /// FastForwardToMorning also clamps this to at least 0.1, so the elapsed/duration division
    /// never divides by zero.
    /// </summary>
    [SerializeField, Min(0.1f)] private float morningFastForwardDuration = 3f;

    [Header("Initial Fade")]
    [SerializeField, Min(0f)] private float initialFadeDuration = 1f;

    [Header("Customer")]
    [SerializeField] private AbstractCharacter customerHorse;

    [Header("Points")]
    public Transform pointStart;
    public Transform pointFirstInForge;
    public Transform pointLadderBottom;
    public Transform pointLadderUp;
    public Transform pointNearLongbeard;
    public Transform pointOrderCounter;

    [Header("Colliders")]
    public BoxCollider2D doorBoxCollider;
    public BoxCollider2D counterBoxCollider;

    [Header("Buildings")]
    public Building Lamp;
    public Building Ladder;

    protected override async UniTask PlayCutscene()
    {
        await PlayIntro();

        // The reward is skipped when no horse customer is assigned or the counter does not receive
        // it.
        if (!await PlayHorseOrder()) return;

        await GiveBootsReward();
    }

    private async UniTask PlayIntro()
    {
        // The counter stays closed until OpenForTutorial at the end of the intro.
        OrderCounter.I.IsOpen = false;
        CharacterActions.I.transform.position = pointStart.position;

        // Paired with SetBlockInput(false, true) at the end of PlayIntro; every step between runs
        // with input blocked.
        PlayerInputController.I.SetBlockInput(true, true);
        CharacterActions.I.Stop();

        doorBoxCollider.enabled = false;
        counterBoxCollider.enabled = false;

        await Cutscene.Wait(2.0f);

        // With no fade instance the fade is skipped, and the scene continues after the two-second
        // wait.
        if (UIFade.I != null)
            await UIFade.I.FadeFromBlack(initialFadeDuration);

        await FastForwardToMorning();

        await CharacterActions.I.MoveTo(pointFirstInForge, 0.5f, 0.05f);
        await DialogueService.I.Say(Actor.Oakling, "Бродач! Твой ученик готов к работе!");

        await CharacterActions.I.MoveTo(pointLadderBottom, 0.5f, 0.05f);
        await CharacterActions.I.ClimbTo(pointLadderUp, 1f, 0.05f);

        await CharacterActions.I.MoveTo(pointNearLongbeard, 0.5f, 0.05f);
        await DialogueService.I.Say(Actor.Oakling, "Бродач?.. Просыпайся.");

        await DialogueService.I.Say(Actor.Longbeard, "А-а!?.. Уже утро?");
        await DialogueService.I.Say(Actor.Longbeard, "К работе? Получается... я тебя всё-таки нанял?");
        await DialogueService.I.Say(Actor.Oakling, "Я тоже рад тебя видеть.");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Слушай внимательно. В шахту без <color={HighlightColor}>лестниц</color> и <color={HighlightColor}>фонарей</color> не лезь.");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"<color={HighlightColor}>Лестница</color> вернёт тебя наверх, а без света копать не получится.");

        await DialogueService.I.Say(Actor.Oakling, "Глубокая мысль.");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"На первый раз возьмешь мои, но потом <color={ActionColor}>пополняй сам</color>.");

        // Adds Ladder with a count of 10 and Lamp with 5. These are the stock Longbeard says he is
        // lending.
        BuildingPlayer.I.AddBuilding(Ladder, 10);
        BuildingPlayer.I.AddBuilding(Lamp, 5);

        await DialogueService.I.Say(Actor.Oakling, "А ты что будешь делать?");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Руководить. А ты <color={ActionColor}>открой кузню</color> и <color={ActionColor}>прими заказ</color> у первого клиента.");

        await DialogueService.I.Say(Actor.Oakling, "Руководить лёжа?");
        await DialogueService.I.Say(Actor.Longbeard, "Не отвлекай начальство.");

        // Reverses the earlier route: top of the ladder, down, then over to the order counter.
        await CharacterActions.I.MoveTo(pointLadderUp, 0.5f, 0.05f);
        await CharacterActions.I.ClimbTo(pointLadderBottom, 1f, 0.05f);
        await CharacterActions.I.MoveTo(pointOrderCounter, 0.5f, 0.05f);

        SoundManager.I.PlaySound(SoundID.DoorOpen, 1.5f);
        await CharacterActions.I.Jump(0f, 3f);

        // Opens the counter before the colliders and input are restored, so the player cannot
        // reach it while it is still closed.
        OrderCounter.I.OpenForTutorial();
        doorBoxCollider.enabled = true;
        counterBoxCollider.enabled = true;

        PlayerInputController.I.SetBlockInput(false, true);
    }

    private async UniTask<bool> PlayHorseOrder()
    {
        // Returning false here makes PlayCutscene end without the reward.
        if (customerHorse == null) return false;

        if (!await OrderCounter.I.ReceiveCustomer(customerHorse))
        {
            return false;
        }

        // The using block disposes the counter highlight once the customer's cutscene is playing
        // or already finished.
        using (TutorialObjectHighlight.Show(OrderCounter.I))
        {
            await UniTask.WaitUntil(() =>
                customerHorse.CurrentCutscene != null &&
                (customerHorse.CurrentCutscene.IsPlaying ||
                 customerHorse.CurrentCutscene.IsFinished),
                cancellationToken: destroyCancellationToken);
        }
        // A second wait until the customer's cutscene is finished. Both waits throw a cancellation
        // if this object is destroyed.
        await UniTask.WaitUntil(() =>
            customerHorse.CurrentCutscene != null &&
            customerHorse.CurrentCutscene.IsFinished,
            cancellationToken: destroyCancellationToken);

        // Not awaited, so the reward starts while the customer is still being released.
        OrderCounter.I.ReleaseCustomer(customerHorse).Forget();
        return true;
    }
    private async UniTask GiveBootsReward()
    {
        // Input was returned at the end of PlayIntro, so it is blocked again for this scripted
        // walk.
        PlayerInputController.I.SetBlockInput(true, true);
        CharacterActions.I.Stop();

        await CharacterActions.I.MoveTo(pointLadderBottom, 0.5f, 0.05f);
        await CharacterActions.I.ClimbTo(pointLadderUp, 1f, 0.05f);
        await CharacterActions.I.MoveTo(pointNearLongbeard, 0.5f, 0.05f);

        await DialogueService.I.Say(
            Actor.Longbeard,
            "Первый заказ готов, клиент заплатил, а кузня всё ещё стоит. Неплохо.");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Держи награду: мои старые сапоги-высокопрыги.");

        await DialogueService.I.Say(
            Actor.Oakling,
            "Зачем мне твои сапоги? Они на тридцать семь размеров больше!");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Зато прыгать будешь выше. В шахте пригодятся.");

        // Raises jump height by 2 while the Quest sound plays.
        CharacterMain.I.UpgradeJumpHeightBy(2);
        SoundManager.I.PlaySound(SoundID.Quest);

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"А рудничный фонарь я, кажется, потерял. Его завалило справа от лестницы в шахте.");

        await DialogueService.I.Say(
            Actor.Oakling,
            "То есть мне ещё и фонарь твой откапывать?");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Если хочешь ходить глубже — придётся.");

        PlayerInputController.I.SetBlockInput(false, true);
    }

    private async UniTask FastForwardToMorning()
    {
        // Falls back to a scene search when no controller is assigned; with none found, the clock
        // is left untouched.
        if (dayNightController == null)
            dayNightController = FindFirstObjectByType<DayNightController>();

        if (dayNightController == null) return;

        // Saves whether time was running, then pauses the clock so only this loop changes the
        // hour.
        bool wasTimeRunning = dayNightController.IsTimeRunning;
        float duration = Mathf.Max(0.1f, morningFastForwardDuration);
        float elapsed = 0f;

        dayNightController.SetTimeRunning(false);
        dayNightController.SetHour(nightStartHour);

        try
        {
            while (elapsed < duration)
            {
                // Elapsed time grows by frame time and progress is clamped to 1. For example, with
                // hours 3 to 7 over 3 s, at 1.5 s progress is 0.5 and the hour is 5.
                elapsed += Time.deltaTime;
                float progress = Mathf.Clamp01(elapsed / duration);
                dayNightController.SetHour(Mathf.Lerp(nightStartHour, workdayStartHour, progress));
                await UniTask.Yield();
            }

            // Sets the exact end hour after the loop.
            dayNightController.SetHour(workdayStartHour);
        }
        finally
        {
            // The finally block restores the saved running state even when the loop is interrupted
            // by an exception.
            dayNightController.SetTimeRunning(wasTimeRunning);
        }
    }
}
