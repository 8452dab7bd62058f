/*
 * Plays a story cutscene in which a customer orders an axe, then starts that order as a story
 * order and coaches the player through it. PlayCutscene blocks input for the dialogue, opens the
 * order through OrderSystem, unlocks the axe-head recipe and the workbench building, and shows a
 * one-item workbench checklist in the order HUD. It then runs GuideOrder alongside
 * OrderSystem.WaitForComplete: each pass of GuideOrder reads owned item amounts and order
 * progress, picks the station to highlight and the hint to say, and waits for the next stage
 * through WaitForStage. After completion the checklist is hidden, the guide task is awaited, and
 * the closing dialogue reports quality and reward.
 */
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;

/// <summary>
/// Первый заказ дровосека: тот же маршрут плавка → ковка → верстак, с сюжетом про дерево.
/// </summary>
public class LumberjackOrder : AbstractCutscene
{
    /// <summary>
    /// Hex colours placed into rich-text color tags; HighlightColor marks items and places,
    /// ActionColor marks input prompts and the drafting table.
    /// </summary>
    private const string HighlightColor = "#F2C94C";
    private const string ActionColor = "#6FCF97";

    /// <summary>
    /// The story order this cutscene offers and starts; DebugPrepareCompletion compares incoming
    /// orders against it.
    /// </summary>
    [SerializeField] private CraftOrder lumberjackOrder;
    /// <summary>
    /// Recipe added to the anvil when the order starts.
    /// </summary>
    [SerializeField] private CraftRecipe AxeHeadRecipe;
    /// <summary>
    /// Building added to the forge's building menu, so the player can build a workbench from the
    /// drafting table.
    /// </summary>
    [SerializeField] private Building buildingWorkbench;
    [Header("Tutorial")]
    [Tooltip("Коллайдер ReturnForge, через который игрок возвращается в кузню по лестнице.")]
    [SerializeField] private Collider2D returnForgeCollider;

    /// <summary>
    /// Child colliders of returnForgeCollider, filled on the first IsPlayerAtForgeEntrance call and
    /// reused afterwards.
    /// </summary>
    Collider2D[] returnForgeColliders;
    /// <summary>
    /// Found when the checklist begins; the null-conditional calls make the checklist steps do
    /// nothing when no HUD exists.
    /// </summary>
    OrderHUD orderHud;
    /// <summary>
    /// Holds the single "build workbench" item; it is cleared on hide, so
    /// CompleteWorkbenchChecklist does nothing afterwards.
    /// </summary>
    readonly List<OrderHUD.ChecklistItem> workbenchChecklist = new();

    public bool DebugPrepareCompletion(ActiveOrder order)
    {
        // Returns true when there is nothing for this cutscene to prepare: it is not playing, the
        // order is another one or not the story one it started, or a workbench already exists.
        // Otherwise it reports whether a workbench could be ensured.
        return !IsPlaying ||
               order.Order != lumberjackOrder ||
               order.Type != OrderType.Story ||
               FindWorkbench() != null ||
               (BuildingSystem.I != null && BuildingSystem.I.DebugEnsureBuilding(buildingWorkbench));
    }

    protected override async UniTask PlayCutscene()
    {
        // Input stays blocked through the opening dialogue and the offer; both the early return on
        // a failed start and the end of the method unblock it.
        PlayerInputController.I.SetBlockInput(true);
        CharacterActions.I.Stop();

        await DialogueService.I.Say(Actor.Lumberjack, $"Добрый день. Мне нужен <color={HighlightColor}>топор</color>.");
        await DialogueService.I.Say(Actor.Lumberjack, "Рабочий, надёжный. Чтобы долго не тупился.");
        await DialogueService.I.Say(Actor.Oakling, "Железный топор подойдёт?");
        await DialogueService.I.Say(Actor.Lumberjack, "Да.");

        await DialogueService.I.Say(Actor.Lumberjack, "...А этому дереву сколько лет?");
        await DialogueService.I.Say(Actor.Oakling, "Какому дереву?");
        await DialogueService.I.Say(Actor.Lumberjack, "Ну этому.");
        await DialogueService.I.Say(Actor.Oakling, "Мы сейчас про топор?");
        await DialogueService.I.Say(Actor.Lumberjack, "Да-да... Топор. Чтобы рукоять была крепкой.");
        await DialogueService.I.Say(Actor.Lumberjack, "...А внутри ствол был полый или комнаты выдолбили?");
        await DialogueService.I.Say(Actor.Oakling, "Я ничего не знаю. Работаю тут второй день.");
        await DialogueService.I.Say(Actor.Oakling, "К чему вообще вопросы про дерево?");
        await DialogueService.I.Say(Actor.Lumberjack, "А? Какое дерево? Странный ты малый.");
        await DialogueService.I.Say(Actor.Lumberjack, "Не забудь хорошую сталь для моего топора.");

        await DialogueService.I.Say(Actor.Oakling, $"<color={HighlightColor}>Железный топор</color>. Хорошая сталь, удобная рукоять.");
        await DialogueService.I.Say(Actor.Oakling, "Я пойду делать?");
        await DialogueService.I.Say(Actor.Lumberjack, "Да-да... Топор...");
        await DialogueService.I.Say(Actor.Lumberjack, "...А молния в него когда-нибудь попадала?");

        await DialogueService.I.Say(Actor.Oakling, "<shake>До свидания.</shake>");
        await DialogueService.I.Say(Actor.Lumberjack, "<wiggle>До свидания.</wiggle>");

        // The offer screen is optional; without the offer UI the order is started directly.
        if (RegularOrderOfferUI.I != null)
            await RegularOrderOfferUI.I.ShowStoryOrder(lumberjackOrder);

        // If OrderSystem refuses the order, input is restored and the cutscene ends before any
        // recipe or building is unlocked.
        if (!OrderSystem.I.TryStartOrder(lumberjackOrder, OrderType.Story))
        {
            PlayerInputController.I.SetBlockInput(false);
            return;
        }

        // The unlock is skipped when no RegularOrderManager exists.
        RegularOrderManager.I?.Unlock(lumberjackOrder);

        Anvil.I.AddRecipe(AxeHeadRecipe);
        BuildingMenu.I.AddBuildingForForge(buildingWorkbench);
        // Captured right after the start, so GuideOrder and its waits can tell when the current
        // order is no longer this one.
        ActiveOrder activeOrder = OrderSystem.I.CurrentOrder;
        // Decided once: with a workbench already present, the checklist starts at 1 of 1, and both
        // the building dialogue and the first guide stage are skipped.
        bool needsWorkbench = FindWorkbench() == null;
        BeginWorkbenchChecklist(!needsWorkbench);

        if (needsWorkbench)
        {
            await DialogueService.I.Say(Actor.Longbeard, $"Пора тратить деньги с первого заказа! Подойди к <color={ActionColor}>чертёжному столу</color> и построй <color={HighlightColor}>верстак</color>. Без него топор не собрать.");
            await DialogueService.I.Say(Actor.Oakling, "Как же ты держал кузню без верстака?");
            await DialogueService.I.Say(Actor.Longbeard, "Я... я его обменял. На эту кровать... За работу!");
        }

        await DialogueService.I.Say(Actor.Longbeard, $"Для топора нужны <color={HighlightColor}>железо, уголь и дерево</color>. Сначала выплавим железо, затем выкуем головку и соберём топор на верстаке. Буду подсказывать по ходу.");
        // Input is released before guidance starts; Shout blocks it again only while a hint is
        // spoken.
        PlayerInputController.I.SetBlockInput(false);

        // Started without awaiting, so hints run while the order proceeds.
        UniTask guideTask = GuideOrder(activeOrder, needsWorkbench);

        // Completion comes from OrderSystem, not from the guide; the checklist is hidden first,
        // and the guide task is awaited so no hint overlaps the closing dialogue.
        await OrderSystem.I.WaitForComplete();
        HideWorkbenchChecklist();
        await guideTask;

        PlayerInputController.I.SetBlockInput(true);
        CharacterActions.I.Stop();

        CraftQuality quality = OrderSystem.I.LastCompletedQuality;
        int reward = OrderSystem.I.LastCompletedMoneyReward;
        await DialogueService.I.Say(Actor.Oakling, "Готово. Железный топор.");
        await DialogueService.I.Say(Actor.Lumberjack, $"Хорошая работа. Качество: <color={CraftQualityUtility.GetColor(quality)}>{CraftQualityUtility.GetDisplayName(quality)}</color>. Вот {reward} монет. И дерево почти не пострадало.");
        await DialogueService.I.Say(Actor.Oakling, "А почему оно должно было...");
        await DialogueService.I.Say(Actor.Lumberjack, "<wiggle>До свидания.</wiggle>");

        PlayerInputController.I.SetBlockInput(false);
    }

    // -------------------------------------------------------------------
    // ПОШАГОВОЕ ОБУЧЕНИЕ
    // -------------------------------------------------------------------

    private async UniTask GuideOrder(ActiveOrder activeOrder, bool needsWorkbench)
    {
        // The three station recipes come from the order's blueprint, treated as a chain: smelting
        // yields the molten metal used in forging, and forging yields the axe head used in
        // assembly.
        ProductionBlueprint blueprint = activeOrder.Order.Production;
        CraftRecipe smeltingRecipe = blueprint != null ? blueprint.GetStep(CraftStation.Oven) : null;
        CraftRecipe forgingRecipe = blueprint != null ? blueprint.GetStep(CraftStation.Anvil) : AxeHeadRecipe;
        CraftRecipe assemblyRecipe = blueprint != null ? blueprint.GetStep(CraftStation.Workbench) : null;
        Item moltenMetal = smeltingRecipe != null ? smeltingRecipe.Result : null;
        Item axeHead = forgingRecipe != null ? forgingRecipe.Result : null;
        // If any link of that chain is missing, guidance is skipped, while PlayCutscene still
        // waits for the order to complete.
        if (smeltingRecipe == null || forgingRecipe == null || assemblyRecipe == null || moltenMetal == null || axeHead == null)
            return;

        // The oven list is taken once when guidance starts and reused in every pass.
        Oven[] ovens = FindObjectsByType<Oven>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        if (ovens.Length == 0)
            return;

        // First stage when no workbench existed: the drafting table is highlighted until any
        // active workbench appears, then the checklist item is ticked.
        if (needsWorkbench)
        {
            // The using disposes the highlight when the wait ends, including on the early return.
            using (TutorialObjectHighlight.Show(FindFirstObjectByType<DraftingTable>()))
                if (!await WaitForStage(activeOrder, () => FindWorkbench() != null))
                    return;

            CompleteWorkbenchChecklist();
            await Shout(
                $"Другое дело! <color={HighlightColor}>Верстак</color> готов — осталось раздобыть железо, уголь и дерево.",
                oaklingLine: "Какие-нибудь мудрые советы?",
                followUpLine: "Следи за карманами — ты не сможешь вынести всё необходимое разом.");
        }

        // One-time flags, so each explanation is shouted only on the first pass that reaches its
        // stage; gathering counts as explained when the workbench hint already named the
        // materials.
        bool gatheringExplained = needsWorkbench;
        bool forgingExplained = false;
        bool assemblyExplained = false;
        bool returnedWithResources = false;
        // Molten metal needed for one axe head; GetRequiredAmount never returns less than 1, so
        // one unit is expected even when forging lists no such ingredient.
        int moltenMetalPerAxeHead = GetRequiredAmount(forgingRecipe, moltenMetal, 1);

        // Each pass checks the stages in this order: workbench present, assembly ingredients,
        // finished head, enough molten metal, busy oven, smelting ingredients, otherwise
        // gathering. The first match wins, its wait ends as soon as anything moves forward, and
        // the next pass checks again.
        while (IsCurrentOrder(activeOrder) && !activeOrder.IsReady)
        {
            Workbench workbench = FindWorkbench();
            // A missing active workbench sends the player back to the drafting table before any
            // other stage is considered.
            if (workbench == null)
            {
                await Shout($"Без <color={HighlightColor}>верстака</color> топор не собрать. Подойди к <color={ActionColor}>чертёжному столу</color> и построй новый.");
                using (TutorialObjectHighlight.Show(FindFirstObjectByType<DraftingTable>()))
                    if (!await WaitForStage(activeOrder, () => FindWorkbench() != null))
                        return;

                CompleteWorkbenchChecklist();
                continue;
            }

            // Snapshots taken before the stage, so each wait detects progress as a rise over these
            // values; e.g. with 0 heads before, forging one makes GetOwnedAmount(axeHead) 1 > 0
            // and the wait ends.
            int progressBefore = activeOrder.Progress;
            int axeHeadsBefore = GetOwnedAmount(axeHead);
            int moltenBefore = GetOwnedAmount(moltenMetal);

            // Assembly is checked first, so a player holding everything goes straight to the
            // workbench even with spare metal.
            if (HasIngredients(assemblyRecipe))
            {
                if (!assemblyExplained)
                {
                    await Shout(
                        $"Головка и дерево готовы. Подойди к <color={HighlightColor}>верстаку</color>, нажми <color={ActionColor}>{{input:Interact}}</color>, выбери топор и начни сборку.",
                        oaklingLine: "А потом?",
                        followUpLine: $"Удерживай маркер в золотой области: <color={ActionColor}>{{input:NavigateLeft}}</color> / <color={ActionColor}>{{input:NavigateRight}}</color>.");
                    assemblyExplained = true;
                }

                // Ends once the order's progress rises or the order becomes ready.
                using (TutorialObjectHighlight.Show(workbench))
                    if (!await WaitForStage(activeOrder, () => activeOrder.Progress > progressBefore || activeOrder.IsReady))
                        return;
                continue;
            }

            // A finished head without the full assembly set leads to the wood hint; the wait ends
            // when the set is complete.
            if (GetOwnedAmount(axeHead) >= GetRequiredAmount(assemblyRecipe, axeHead, 1))
            {
                await Shout($"Головка уже готова. Осталось добыть <color={HighlightColor}>дерево</color> для рукояти — затем соберём топор на верстаке.");
                if (!await WaitForStage(activeOrder, () => HasIngredients(assemblyRecipe) || activeOrder.IsReady))
                    return;
                continue;
            }

            // Enough molten metal for one head sends the player to the anvil; the wait ends on a
            // new head or on any order progress.
            if (GetOwnedAmount(moltenMetal) >= moltenMetalPerAxeHead)
            {
                if (!forgingExplained)
                {
                    await Shout(
                        $"Расплавленное железо готово. Неси его к <color={HighlightColor}>наковальне</color> и выкуй головку топора.",
                        followUpLine: $"Именно. Бей <color={ActionColor}>{{input:Jump}}</color> или <color={ActionColor}>{{input:Interact}}</color>, когда маркер окажется в цели. От точности зависит качество головки.",
                        oaklingLine: "Опять ловить золотую область?");
                    forgingExplained = true;
                }

                using (TutorialObjectHighlight.Show(Anvil.I))
                    if (!await WaitForStage(activeOrder, () => GetOwnedAmount(axeHead) > axeHeadsBefore || activeOrder.Progress > progressBefore || activeOrder.IsReady))
                        return;
                continue;
            }

            // A busy oven means smelting is underway, so no hint is said; the loop only waits for
            // its output or later progress.
            if (FindBusyOven(ovens) != null)
            {
                if (!await WaitForStage(activeOrder, () => GetOwnedAmount(moltenMetal) > moltenBefore || GetOwnedAmount(axeHead) > axeHeadsBefore || activeOrder.Progress > progressBefore || activeOrder.IsReady))
                    return;
                continue;
            }

            // With smelting inputs in hand, the first pass waits until the player is at the forge
            // entrance and holds every raw material of the order's production plan, so the oven
            // hint comes on return from gathering.
            if (HasIngredients(smeltingRecipe))
            {
                if (!returnedWithResources)
                {
                    // Stays false, and guidance ends, if the order stops being current during this
                    // wait.
                    returnedWithResources = await WaitForStage(activeOrder, () => IsPlayerAtForgeEntrance() && HasRawMaterialsForOrder(activeOrder, OrderSystem.I));

                    if (!returnedWithResources)
                        return;
                }

                await Shout(
                    $"Железо и уголь есть. Подойди к <color={HighlightColor}>печи</color>, нажми <color={ActionColor}>{{input:Interact}}</color> и начни плавку. Зажимай кнопку для нагрева, отпускай для восстановления воздуха и держи жар в зелёной зоне.");

                // Falls back to this object's position when no character exists; the nearest
                // active oven is the one highlighted.
                Vector3 playerPosition = CharacterMain.I != null ? CharacterMain.I.transform.position : transform.position;
                Oven oven = FindClosest(ovens, playerPosition);
                using (TutorialObjectHighlight.Show(oven))
                    if (!await WaitForStage(activeOrder, () => FindBusyOven(ovens) != null || GetOwnedAmount(moltenMetal) > moltenBefore || GetOwnedAmount(axeHead) > axeHeadsBefore || activeOrder.Progress > progressBefore || activeOrder.IsReady))
                        return;
                continue;
            }

            // With nothing usable in hand, the gathering hint is said once; later passes only wait
            // for an inventory or order change.
            if (!gatheringExplained)
            {
                await Shout(
                    $"Для топора нужны <color={HighlightColor}>железо, уголь и дерево</color>. Спускайся в шахту и принеси всё необходимое.",
                    followUpLine: "Если будешь долго стоять — раньше тебя научится.",
                    oaklingLine: "А верстак за меня поработает?");
                gatheringExplained = true;
            }

            if (!await WaitForStage(activeOrder, () => HasIngredients(smeltingRecipe) || HasIngredients(assemblyRecipe) || GetOwnedAmount(moltenMetal) > moltenBefore || GetOwnedAmount(axeHead) > axeHeadsBefore || activeOrder.Progress > progressBefore || activeOrder.IsReady))
                return;
        }

        // Leaving the loop because the order is no longer current ends guidance; only a ready
        // current order gets the delivery hint.
        if (!IsCurrentOrder(activeOrder) || !activeOrder.IsReady)
            return;

        // 800 ms pause before the delivery hint; the order is checked again because it may stop
        // being current during the pause.
        await UniTask.Delay(800, cancellationToken: destroyCancellationToken);
        if (!IsCurrentOrder(activeOrder))
            return;

        await Shout($"Топор готов. Неси его к <color={HighlightColor}>стойке заказов</color> — клиент ждёт.");
        // The order counter stays highlighted until the order is no longer current, and that also
        // ends the guide task.
        using (TutorialObjectHighlight.Show(OrderCounter.I))
            await UniTask.WaitUntil(() => !IsCurrentOrder(activeOrder), cancellationToken: destroyCancellationToken);
    }

    /// <summary>
    /// Waits until the stage is reached, the order system is gone, or the current order changes.
    /// Returns true only if the order is still current and the condition still holds, so callers
    /// return on false to stop guidance.
    /// </summary>
    private async UniTask<bool> WaitForStage(ActiveOrder activeOrder, System.Func<bool> stageReached)
    {
        await UniTask.WaitUntil(
            () => OrderSystem.I == null || OrderSystem.I.CurrentOrder != activeOrder || stageReached(),
            cancellationToken: destroyCancellationToken);

        // stageReached is evaluated again here, so a condition that turned false again counts as
        // failure.
        return IsCurrentOrder(activeOrder) && stageReached();
    }

    /// <summary>
    /// Says one Longbeard line, an optional Oakling reply and an optional Longbeard follow-up,
    /// skipping null or empty lines; callers that name followUpLine first still get that spoken
    /// order.
    /// </summary>
    private async UniTask Shout(
        string longbeardLine,
        string oaklingLine = null,
        string followUpLine = null)
    {
        if (DialogueService.I == null)
            return;

        // Input is blocked only when a controller exists; the finally block unblocks it when one
        // exists, even if the dialogue throws or is cancelled.
        bool wasInputLocked = PlayerInputController.I != null;
        if (wasInputLocked)
        {
            PlayerInputController.I.SetBlockInput(true);
            CharacterActions.I?.Stop();
        }

        try
        {
            await DialogueService.I.Say(Actor.Longbeard, longbeardLine);

            if (!string.IsNullOrEmpty(oaklingLine))
                await DialogueService.I.Say(Actor.Oakling, oaklingLine);

            if (!string.IsNullOrEmpty(followUpLine))
                await DialogueService.I.Say(Actor.Longbeard, followUpLine);
        }
        finally
        {
            if (PlayerInputController.I != null)
                PlayerInputController.I.SetBlockInput(false);
        }
    }

    /// <summary>
    /// Returns the first active and enabled workbench, or null; the search leaves out inactive
    /// objects and the check leaves out disabled components.
    /// </summary>
    private static Workbench FindWorkbench()
    {
        Workbench[] workbenches = FindObjectsByType<Workbench>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (Workbench workbench in workbenches)
            if (workbench != null && workbench.isActiveAndEnabled)
                return workbench;

        return null;
    }

    /// <summary>
    /// Replaces any earlier checklist with one item needing 1; its progress is already 1 when a
    /// workbench exists.
    /// </summary>
    private void BeginWorkbenchChecklist(bool isBuilt)
    {
        orderHud = FindFirstObjectByType<OrderHUD>();
        workbenchChecklist.Clear();
        workbenchChecklist.Add(new OrderHUD.ChecklistItem
        {
            Title = "Построить верстак",
            Required = 1,
            Progress = isBuilt ? 1 : 0
        });
        RefreshWorkbenchChecklist();
    }

    private void CompleteWorkbenchChecklist()
    {
        if (workbenchChecklist.Count == 0)
            return;

        // Only the first item exists, and its progress jumps straight to the required 1.
        workbenchChecklist[0].Progress = 1;
        RefreshWorkbenchChecklist();
    }

    private void RefreshWorkbenchChecklist()
    {
        orderHud?.ShowChecklist(this, null, workbenchChecklist, true);
    }

    private void HideWorkbenchChecklist()
    {
        orderHud?.HideChecklist(this);
        workbenchChecklist.Clear();
    }

    /// <summary>
    /// Disabling the cutscene object removes the checklist, so it does not stay on the HUD.
    /// </summary>
    private void OnDisable()
    {
        HideWorkbenchChecklist();
    }

    /// <summary>
    /// Returns the first oven reporting IsBusy, skipping destroyed entries, or null.
    /// </summary>
    private static Oven FindBusyOven(Oven[] ovens)
    {
        foreach (Oven oven in ovens)
            if (oven != null && oven.IsBusy)
                return oven;

        return null;
    }

    /// <summary>
    /// Linear scan by squared distance, which ranks the same as distance without a square root;
    /// e.g. distances 3 and 4 give 9 and 16, so the first wins. On a tie the earlier component
    /// stays because of &gt;=, and null is returned when none is active.
    /// </summary>
    private static T FindClosest<T>(T[] components, Vector3 position) where T : Component
    {
        T closest = null;
        float closestSqrDistance = float.MaxValue;
        foreach (T component in components)
        {
            if (component == null || !component.gameObject.activeInHierarchy)
                continue;

            float sqrDistance = (component.transform.position - position).sqrMagnitude;
            if (sqrDistance >= closestSqrDistance)
                continue;

            closest = component;
            closestSqrDistance = sqrDistance;
        }

        return closest;
    }

    /// <summary>
    /// Sums every ingredient entry for the item, times craftAmount; e.g. entries of 2 and 1 with
    /// craftAmount 1 give 3. A total of 0 is raised to 1.
    /// </summary>
    private static int GetRequiredAmount(CraftRecipe recipe, Item item, int craftAmount)
    {
        int amount = 0;
        foreach (RecipeIngredient ingredient in recipe.Ingredients)
            if (ingredient.Item == item)
                amount += ingredient.Amount * craftAmount;

        return Mathf.Max(1, amount);
    }

    /// <summary>
    /// True only when every ingredient has an item and its owned count reaches the amount; a recipe
    /// with no ingredients passes, and a missing recipe or order system fails.
    /// </summary>
    private static bool HasIngredients(CraftRecipe recipe)
    {
        if (recipe == null || OrderSystem.I == null)
            return false;

        foreach (RecipeIngredient ingredient in recipe.Ingredients)
            if (ingredient.Item == null || OrderSystem.I.GetOwnedAmount(ingredient.Item) < ingredient.Amount)
                return false;

        return true;
    }

    /// <summary>
    /// A missing item or order system counts as zero owned, so the comparisons in GuideOrder simply
    /// fail.
    /// </summary>
    private static int GetOwnedAmount(Item item)
    {
        return item != null && OrderSystem.I != null ? OrderSystem.I.GetOwnedAmount(item) : 0;
    }

    /// <summary>
    /// Проверяет готовность только сырья активного заказа, не запуская его производство.
    /// </summary>
    private static bool HasRawMaterialsForOrder(ActiveOrder activeOrder, OrderSystem orderSystem)
    {
        // Needs a valid plan and every raw-material requirement satisfied; an empty raw-material
        // list passes.
        ProductionPlan productionPlan = orderSystem.GetProductionPlan(activeOrder);
        if (!productionPlan.IsValid)
            return false;

        foreach (ProductionRequirement requirement in productionPlan.RawMaterials)
            if (!requirement.IsSatisfied)
                return false;

        return true;
    }

    /// <summary>
    /// Compares by reference with the order captured when it started.
    /// </summary>
    private static bool IsCurrentOrder(ActiveOrder activeOrder)
    {
        return OrderSystem.I != null && OrderSystem.I.CurrentOrder == activeOrder;
    }

    /// <summary>
    /// False when the trigger collider, the controller or the player's collider is missing;
    /// otherwise the player is tested against the trigger's colliders.
    /// </summary>
    private bool IsPlayerAtForgeEntrance()
    {
        if (returnForgeCollider == null || PlayerInputController.I == null)
            return false;

        Collider2D playerCollider = PlayerInputController.I.GetComponent<Collider2D>();
        if (playerCollider == null)
            return false;

        // Filled on the first call only; GetComponentsInChildren also includes the collider's own
        // object.
        returnForgeColliders ??= returnForgeCollider.GetComponentsInChildren<Collider2D>();
        return IsTouchingAny(returnForgeColliders, playerCollider);
    }
}
