/*
 * Plays the horse's story order. Dialogue runs with input blocked, an offer screen may follow, and
 * then the horseshoe order is started through the OrderSystem singleton. While that order is
 * active, PlayCutscene waits for completion and runs GuideOrder alongside. GuideOrder watches the
 * order's progress and the player's molten metal stock, and in response shows Longbeard hints and
 * highlights the nearest oven, the anvil or the order counter. All of the guide's waits go through
 * WaitForStage, which also ends when the tracked ActiveOrder stops being current, so the guide
 * unwinds once the order is no longer active. After completion, the recorded quality and reward
 * are spoken and input is released.
 */
using Core.Foundation;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;

public class HorseOrder : AbstractCutscene
{
    /// <summary>
    /// These are hex colours for rich-text color tags. HighlightColor marks items and stations, and
    /// ActionColor marks what the player should do.
    /// </summary>
    private const string HighlightColor = "#F2C94C";
    private const string ActionColor = "#6FCF97";

    [SerializeField]
    private CraftOrder horseOrder;

    [Header("Tutorial")]
    [Tooltip("Область кузни, вход в которую запускает подсказки Бродача.")]
    public Collider2D ForgeAreaCollider;

    /// <summary>
    /// The first IsPlayerAtForgeEntrance call fills this with every Collider2D under
    /// ForgeAreaCollider, including its own. The ??= keeps that first result, so colliders added
    /// later are not picked up.
    /// </summary>
    private Collider2D[] forgeAreaColliders;

    /// <summary>
    /// Input is blocked for the opening dialogue. The early exit after a failed start and the
    /// normal end both call SetBlockInput(false).
    /// </summary>
    protected override async UniTask PlayCutscene()
    {
        Singleton<PlayerInputController>.I.SetBlockInput(true);
        Singleton<CharacterActions>.I.Stop();

        Singleton<SoundManager>.I.PlaySound(SoundID.HorseSnorting);
        await Singleton<DialogueService>.I.Say(
            Actor.Horse,
            $"Добрый день. Мне нужны две <color={HighlightColor}>железные подковы</color>.");
        await Singleton<DialogueService>.I.Say(Actor.Oakling, "Четыре?");
        Singleton<SoundManager>.I.PlaySound(SoundID.HorseSnorting);
        await Singleton<DialogueService>.I.Say(Actor.Horse, "<shake>Две.</shake> Я тебе кто?");
        await Singleton<DialogueService>.I.Say(Actor.Oakling, "Конь?");
        Singleton<SoundManager>.I.PlaySound(SoundID.HorseSnorting);

        await Singleton<DialogueService>.I.Say(
            Actor.Horse,
            "Вот именно. Чем лучше работа, тем больше заплачу. Заскачу позже.");
        await Singleton<DialogueService>.I.Say(Actor.Longbeard, "И НИКАКИХ ВОЗВРАТОВ!!!");
        Singleton<SoundManager>.I.PlaySound(SoundID.HorseSnorting);
        await Singleton<DialogueService>.I.Say(Actor.Horse, "...Вот это сервис.");

        // The offer UI is optional. Without it, the cutscene goes straight to starting the order.
        if (Singleton<RegularOrderOfferUI>.I != null)
            await Singleton<RegularOrderOfferUI>.I.ShowStoryOrder(horseOrder);

        // If the order can't start, input is unblocked and the cutscene ends without unlocking the
        // order or running the guide.
        if (!Singleton<OrderSystem>.I.TryStartOrder(horseOrder, OrderType.Story))
        {
            Singleton<PlayerInputController>.I.SetBlockInput(false);
            return;
        }

        // Because of the null-conditional, nothing is unlocked when no RegularOrderManager exists.
        Singleton<RegularOrderManager>.I?.Unlock(horseOrder);

        await Singleton<DialogueService>.I.Say(
            Actor.Longbeard,
            $"Для подков нужны железо и уголь. <color={ActionColor}>Спускайся в шахту</color>, остальное покажу по ходу.");

        // The order is captured right after starting so the guide tracks this exact instance.
        // GuideOrder compares it against CurrentOrder to notice that the order is no longer
        // current.
        ActiveOrder activeOrder = Singleton<OrderSystem>.I.CurrentOrder;
        Singleton<PlayerInputController>.I.SetBlockInput(false);
        // The guide is started without awaiting so its hints run during the wait for completion.
        // Awaiting it afterwards keeps the closing dialogue from overlapping a hint the guide is
        // still speaking.
        UniTask guideTask = GuideOrder(activeOrder);
        await Singleton<OrderSystem>.I.WaitForComplete();
        await guideTask;
        Singleton<PlayerInputController>.I.SetBlockInput(true);
        Singleton<CharacterActions>.I.Stop();

        // These values are read only after WaitForComplete has returned, so they come from the
        // order that just finished.
        CraftQuality quality = Singleton<OrderSystem>.I.LastCompletedQuality;
        int reward = Singleton<OrderSystem>.I.LastCompletedMoneyReward;

        await Singleton<DialogueService>.I.Say(
            Actor.Oakling,
            $"Готово. <color={HighlightColor}>Две железные подковы</color>.");
        Singleton<SoundManager>.I.PlaySound(SoundID.HorseSnorting);
        await Singleton<DialogueService>.I.Say(
            Actor.Horse,
            $"Качество: <color={CraftQualityUtility.GetColor(quality)}>{CraftQualityUtility.GetDisplayName(quality)}</color>. " +
            $"Вот твои {reward} монет.");
        Singleton<SoundManager>.I.PlaySound(SoundID.HorseSnorting);
        await Singleton<DialogueService>.I.Say(Actor.Horse, "Но обе правые. Хорошо, что у меня только две ноги.");
        await Singleton<DialogueService>.I.Say(Actor.Oakling, "И обе правые?");
        Singleton<SoundManager>.I.PlaySound(SoundID.HorseSnorting);
        await Singleton<DialogueService>.I.Say(Actor.Horse, "Я поскакал.");
        Singleton<SoundManager>.I.PlaySound(SoundID.HorseNeighing);

        Singleton<PlayerInputController>.I.SetBlockInput(false);
    }

    /// <summary>
    /// Nothing is shown when the order is null, has no anvil step or anvil ingredients, or the
    /// scene has no active ovens. Otherwise each loop pass takes one of three branches: enough
    /// molten metal gives the anvil hint, a busy oven gives a silent wait, and anything else gives
    /// the oven-loading hint.
    /// </summary>
    private async UniTask GuideOrder(ActiveOrder activeOrder)
    {
        if (activeOrder == null) return;

        OrderSystem orderSystem = Singleton<OrderSystem>.I;
        Oven[] ovens = FindObjectsByType<Oven>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        // The anvil step's first ingredient is treated as the molten metal that the whole guide
        // tracks.
        CraftRecipe anvilRecipe = activeOrder.Order.Production != null
                                      ? activeOrder.Order.Production.GetStep(CraftStation.Anvil)
                                      : null;
        Item moltenMetal = anvilRecipe != null && anvilRecipe.Ingredients.Count > 0
                               ? anvilRecipe.Ingredients[0].Item
                               : null;
        if (ovens.Length == 0 || anvilRecipe == null || moltenMetal == null) return;

        // This is the molten metal needed for a single item. For example, an anvil recipe listing
        // that metal once with Amount 2 gives 2, and the result is at least 1.
        int moltenMetalPerItem = GetRequiredAmount(anvilRecipe, moltenMetal, 1);

        // No hint appears until the player touches the forge area while every raw material in the
        // production plan is satisfied. If the order stops being current first, the guide ends
        // silently.
        if (!await WaitForStage(activeOrder,
                                () => IsPlayerAtForgeEntrance() && HasRawMaterialsForOrder(activeOrder, orderSystem)))
            return;

        while (IsCurrentOrder(activeOrder) && !activeOrder.IsReady)
        {
            // The progress is snapshotted on every pass so the waits below can tell when another
            // item has been finished.
            int progressBefore = activeOrder.Progress;
            int owned = GetOwnedAmount(orderSystem, moltenMetal);

            if (owned >= moltenMetalPerItem)
            {
                // Progress 0 means no item has been forged yet, so only the first item gets the
                // full anvil and quality explanation. Later items get a shorter reminder.
                if (activeOrder.Progress == 0)
                    await Shout(
                        $"Неси металл к <color={HighlightColor}>наковальне</color>. " +
                        "И бей <color=" + ActionColor + ">{input:Jump}</color> или " +
                        "<color=" + ActionColor + ">{input:Interact}</color>: точность ударов определит " +
                        "качество и оплату.");
                else
                    await Shout($"Второй металл готов — снова к <color={HighlightColor}>наковальне</color>.");

                // The using block disposes the anvil highlight on every exit from it, including
                // the early return.
                using (TutorialObjectHighlight.Show(Singleton<Anvil>.I))
                {
                    if (!await WaitForStage(activeOrder,
                                            () => activeOrder.Progress > progressBefore || activeOrder.IsReady))
                        return;
                }

                // The loop then re-evaluates from the top with fresh progress and stock.
                continue;
            }

            // No hint is shown while any oven is smelting. The wait ends when the metal stock
            // rises, progress advances or the order is ready.
            Oven busyOven = FindBusyOven(ovens);
            if (busyOven != null)
            {
                int moltenBeforeSmelting = GetOwnedAmount(orderSystem, moltenMetal);
                if (!await WaitForStage(activeOrder,
                                        () => GetOwnedAmount(orderSystem, moltenMetal) > moltenBeforeSmelting ||
                                              activeOrder.Progress > progressBefore ||
                                              activeOrder.IsReady))
                    return;

                continue;
            }

            // This branch is reached when there is neither enough metal nor a busy oven, so the
            // player is asked to load an oven.
            if (activeOrder.Progress == 0)
                await Shout($"Загрузи <color={HighlightColor}>железо и уголь</color> в печь: " +
                            $"и начни плавку. Зажимай кнопку для нагрева, отпускай для восстановления воздуха и держи жар в зелёной зоне.");
            else
                await Shout($"Для второй подковы снова загрузи <color={HighlightColor}>железо и уголь</color> в печь. " +
                            $"И удерживай жар в зелёной зоне.");

            int moltenBeforeLoading = GetOwnedAmount(orderSystem, moltenMetal);
            // When no CharacterMain exists, the cutscene's own position is used instead.
            Vector3 playerPosition = Singleton<CharacterMain>.I != null
                                         ? Singleton<CharacterMain>.I.transform.position
                                         : transform.position;
            // The oven is picked by squared distance. FindClosest returns null only if every entry
            // is null or destroyed.
            Oven targetOven = FindClosest(ovens, playerPosition);
            {
                using (TutorialObjectHighlight.Show(targetOven))
                {
                    // The wait ends when any oven becomes busy, not only the highlighted one, or
                    // when the stock rises, progress advances or the order is ready.
                    if (!await WaitForStage(
                            activeOrder,
                            () => FindBusyOven(ovens) != null ||
                                  GetOwnedAmount(orderSystem, moltenMetal) > moltenBeforeLoading ||
                                  activeOrder.Progress > progressBefore ||
                                  activeOrder.IsReady))
                        return;
                }
            }
        }

        // The loop also exits when the order stops being current, so the closing hint is given
        // only for a ready order that is still current.
        if (!IsCurrentOrder(activeOrder) || !activeOrder.IsReady) return;

        // The 800 ms pause is cancelled if this component is destroyed. The order may stop being
        // current during the pause, hence the check after it.
        await UniTask.Delay(800, cancellationToken: destroyCancellationToken);
        if (!IsCurrentOrder(activeOrder)) return;

        await Shout($"Подковы готовы. <color={ActionColor}>Отнеси заказ к стойке</color>.");

        using (TutorialObjectHighlight.Show(Singleton<OrderCounter>.I))
        {
            // The counter stays highlighted until OrderSystem no longer reports this order as
            // current.
            await UniTask.WaitUntil(() => !IsCurrentOrder(activeOrder),
                                    cancellationToken: destroyCancellationToken);
        }
    }

    /// <summary>
    /// The condition is evaluated again after the wait because the wait can also end on a missing
    /// OrderSystem or a different current order. The method returns true only if the stage was
    /// reached and the order is still current; callers treat false as a signal to stop guiding.
    /// </summary>
    private async UniTask<bool> WaitForStage(ActiveOrder activeOrder, System.Func<bool> stageReached)
    {
        await UniTask.WaitUntil(
            () => Singleton<OrderSystem>.I == null ||
                  Singleton<OrderSystem>.I.CurrentOrder != activeOrder || stageReached(),
            cancellationToken: destroyCancellationToken);

        return Singleton<OrderSystem>.I != null &&
               Singleton<OrderSystem>.I.CurrentOrder == activeOrder &&
               stageReached();
    }

    /// <summary>
    /// Input is blocked and the character stopped only while the line is spoken. The finally block
    /// unblocks input even if Say throws or is cancelled, and the whole method does nothing without
    /// a DialogueService.
    /// </summary>
    private async UniTask Shout(string longbeardLine)
    {
        if (Singleton<DialogueService>.I == null) return;

        if (Singleton<PlayerInputController>.I != null)
        {
            Singleton<PlayerInputController>.I.SetBlockInput(true);
            if (Singleton<CharacterActions>.I != null)
                Singleton<CharacterActions>.I.Stop();
        }

        try
        {
            await Singleton<DialogueService>.I.Say(Actor.Longbeard, longbeardLine);
        }
        finally
        {
            if (Singleton<PlayerInputController>.I != null)
                Singleton<PlayerInputController>.I.SetBlockInput(false);
        }
    }

    /// <summary>
    /// Returns the first oven that is non-null, not destroyed per Unity's null check, and reports
    /// IsBusy. Returns null if there is none.
    /// </summary>
    private static Oven FindBusyOven(Oven[] ovens)
    {
        foreach (Oven oven in ovens)
        {
            if (oven != null && oven.IsBusy)
                return oven;
        }

        return null;
    }

    private static T FindClosest<T>(T[] components, Vector3 position) where T : Component
    {
        T closest = null;
        float closestDistance = float.MaxValue;

        foreach (T component in components)
        {
            if (component == null) continue;

            // Squared distance keeps the same ordering as real distance and avoids a square root.
            float distance = (component.transform.position - position).sqrMagnitude;
            if (distance >= closestDistance) continue;

            closest = component;
            closestDistance = distance;
        }

        return closest;
    }

    /// <summary>
    /// Every ingredient entry for the item is summed and scaled by craftAmount. For example,
    /// entries of 1 and 2 with craftAmount 1 give 3. No match gives 0, which is raised to 1.
    /// </summary>
    private static int GetRequiredAmount(CraftRecipe recipe, Item item, int craftAmount)
    {
        int amount = 0;
        foreach (RecipeIngredient ingredient in recipe.Ingredients)
        {
            if (ingredient.Item == item) amount += ingredient.Amount * craftAmount;
        }

        return Mathf.Max(1, amount);
    }

    /// <summary>
    /// Returns false for an invalid plan or any unmet raw material. A valid plan with no raw
    /// materials counts as satisfied.
    /// </summary>
    private static bool HasRawMaterialsForOrder(ActiveOrder activeOrder, OrderSystem orderSystem)
    {
        ProductionPlan plan = orderSystem.GetProductionPlan(activeOrder);
        if (!plan.IsValid) return false;

        foreach (ProductionRequirement requirement in plan.RawMaterials)
        {
            if (!requirement.IsSatisfied) return false;
        }

        return true;
    }

    /// <summary>
    /// A null item counts as zero owned.
    /// </summary>
    private static int GetOwnedAmount(OrderSystem orderSystem, Item item)
    {
        return item == null ? 0 : orderSystem.GetOwnedAmount(item);
    }

    private static bool IsCurrentOrder(ActiveOrder activeOrder)
    {
        return Singleton<OrderSystem>.I != null && Singleton<OrderSystem>.I.CurrentOrder == activeOrder;
    }

    /// <summary>
    /// Returns false when the forge area is unset, there is no PlayerInputController, or that
    /// object has no Collider2D. Otherwise the player's collider is tested against the cached forge
    /// colliders.
    /// </summary>
    private bool IsPlayerAtForgeEntrance()
    {
        if (ForgeAreaCollider == null || Singleton<PlayerInputController>.I == null) return false;

        Collider2D playerCollider = Singleton<PlayerInputController>.I.GetComponent<Collider2D>();
        if (playerCollider == null) return false;

        forgeAreaColliders ??= ForgeAreaCollider.GetComponentsInChildren<Collider2D>();
        return IsTouchingAny(forgeAreaColliders, playerCollider);
    }

    private static bool IsOnSurface()
    {
        return SingletonMono<GameModeController>.I != null &&
               SingletonMono<GameModeController>.I.Area != null &&
               SingletonMono<GameModeController>.I.Area.State == AreaMode.Surface;
    }
}
