/*
 * Makes a placed grindstone the condition for the knight's visit. If none exists, the intro
 * explains the cost and adds the grindstone to the build menu. A HUD checklist then starts,
 * refreshed from Update every 0.2 s of unscaled time. The horseshoe and axe regular orders are
 * kept spawned until both are completed, which the CompletedDetailed event reports. After that the
 * code waits for the grindstone. The trackingPreparation flag is shared by Update,
 * IsPreparationActive and OnDisable. It is cleared after the knight announcement, together with
 * the highlight and the checklist.
 */
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Третья катсцена:
/// строит точильный круг и ведёт первого рыцаря.
/// </summary>
public class Task03 : AbstractCutscene
{
    private const string HighlightColor = "#F2C94C";
    private const string ActionColor = "#6FCF97";

    [Header("Preparation")]
    [SerializeField] private Building grindstoneBuilding;
    [SerializeField] private CraftOrder horseshoeOrder;
    [SerializeField] private CraftOrder axeOrder;

    [Header("Customer")]
    [SerializeField] private AbstractCharacter customerKnight;

    /// <summary>
    /// Filled only by OnOrderCompleted and cleared before each order loop; as a set, repeated
    /// completions of the same order count once.
    /// </summary>
    private readonly HashSet<CraftOrder> completedPreparationOrders = new();
    /// <summary>
    /// Layout that RefreshPreparationChecklist repeats index by index: money at 0, then one entry
    /// per item cost with a non-null item, then the build entry last. For example, two costs with
    /// one null item give money, one item, and build at index 2.
    /// </summary>
    private readonly List<OrderHUD.ChecklistItem> preparationChecklist = new();
    private OrderHUD preparationHud;
    private bool trackingPreparation;
    /// <summary>
    /// Next unscaled time at which Update may refresh the checklist.
    /// </summary>
    private float nextPreparationRefresh;
    /// <summary>
    /// Drafting-table highlight handle; null while nothing is shown. The ??= assignment keeps it to
    /// a single highlight.
    /// </summary>
    private System.IDisposable draftingTableHighlight;

    /// <summary>
    /// True only while tracking is on and no grindstone is found.
    /// </summary>
    public bool IsPreparationActive => trackingPreparation && FindPlacedGrindstone() == null;

    /// <summary>
    /// Works only during active preparation and when DebugEnsureBuilding succeeds. It then
    /// refreshes the checklist and reports whether a grindstone is now found.
    /// </summary>
    public bool DebugCompletePreparation()
    {
        if (!IsPreparationActive || BuildingSystem.I == null ||
            !BuildingSystem.I.DebugEnsureBuilding(grindstoneBuilding))
            return false;

        RefreshPreparationChecklist();
        return FindPlacedGrindstone() != null;
    }

    private void BeginPreparationChecklist()
    {
        // The HUD may be absent; every later use goes through null-conditional calls.
        preparationHud = FindFirstObjectByType<OrderHUD>();
        preparationChecklist.Clear();
        preparationChecklist.Add(new OrderHUD.ChecklistItem
        {
            Title = "Накопить монеты",
            Required = grindstoneBuilding.MoneyCost
        });

        foreach (var cost in grindstoneBuilding.ItemCosts)
        {
            if (cost.item != null)
            {
                preparationChecklist.Add(new OrderHUD.ChecklistItem
                {
                    Title = $"Собрать: {cost.item.Title}",
                    Required = cost.amount
                });
            }
        }

        preparationChecklist.Add(new OrderHUD.ChecklistItem
        {
            Title = "Построить точильный круг",
            Required = 1
        });

        // Tracking is set before the first refresh so that Update keeps polling afterwards.
        trackingPreparation = true;
        RefreshPreparationChecklist();
    }

    private void Update()
    {
        // Unscaled time keeps the 0.2 s throttle working when timeScale changes. For example, a
        // refresh at 10.0 s blocks further refreshes until 10.2 s.
        if (!trackingPreparation || Time.unscaledTime < nextPreparationRefresh)
            return;

        nextPreparationRefresh = Time.unscaledTime + 0.2f;
        RefreshPreparationChecklist();
    }

    private void RefreshPreparationChecklist()
    {
        bool built = FindPlacedGrindstone() != null;
        int money = ForgeManager.I != null ? ForgeManager.I.Money : 0;
        // Readiness starts from the money check and is ANDed with each item check. For example, a
        // cost of 50 with 40 money stays false whatever items are owned.
        bool ready = money >= grindstoneBuilding.MoneyCost;

        UpdatePreparationProgress(0, money, built);

        int requirementIndex = 1;
        foreach (var cost in grindstoneBuilding.ItemCosts)
        {
            if (cost.item == null)
                continue;

            int owned = OrderSystem.I != null ? OrderSystem.I.GetOwnedAmount(cost.item) : 0;
            ready &= owned >= cost.amount;
            // Item entries are counted in the same order and with the same null skip as in
            // BeginPreparationChecklist.
            UpdatePreparationProgress(requirementIndex++, owned, built);
        }

        // After the loop, requirementIndex points at the last entry, the build step.
        UpdatePreparationProgress(requirementIndex, built ? 1 : 0, built);
        preparationHud?.ShowChecklist(this, "Подготовка к заточке", preparationChecklist);

        // Highlights the drafting table only while everything is affordable and nothing is built.
        // In every other state the highlight is disposed.
        if (!built && ready)
        {
            draftingTableHighlight ??= TutorialObjectHighlight.Show(FindFirstObjectByType<DraftingTable>());
        }
        else
        {
            ClearDraftingTableHighlight();
        }
    }

    private void ClearDraftingTableHighlight()
    {
        draftingTableHighlight?.Dispose();
        draftingTableHighlight = null;
    }

    private void UpdatePreparationProgress(int index, int current, bool built)
    {
        var item = preparationChecklist[index];
        // A built grindstone, or an entry already reporting IsComplete, gives full Progress.
        // Otherwise current is clamped to 0..Required. For example, Required 1 and 3 owned gives
        // 1.
        item.Progress = built || item.IsComplete ? item.Required : Mathf.Clamp(current, 0, item.Required);
    }

    private void OnDisable()
    {
        // Stops polling and removes both the highlight and the checklist when the component is
        // disabled.
        trackingPreparation = false;
        ClearDraftingTableHighlight();
        preparationHud?.HideChecklist(this);
    }

    protected override async UniTask PlayCutscene()
    {
        // Without a configured grindstone building the cutscene does nothing.
        if (grindstoneBuilding == null) return;

        var grindstone = FindPlacedGrindstone();

        if (grindstone == null)
        {
            await PlayPreparationIntro();
            BeginPreparationChecklist();
            // Checked again after the intro; if a grindstone already exists, the order loop and
            // the wait are skipped.
            grindstone = FindPlacedGrindstone();

            if (grindstone == null)
            {
                // The order loop can also end early when the grindstone is built, in which case
                // WaitForGrindstone returns at once.
                await CompleteTwoRegularOrders();
                grindstone = await WaitForGrindstone();
            }
        }

        if (grindstone == null) return;

        await AnnounceKnight();
        // The checklist stays visible during the announcement and is hidden only afterwards.
        trackingPreparation = false;
        ClearDraftingTableHighlight();
        preparationHud?.HideChecklist(this);
        await PlayKnightOrder();
    }

    private async UniTask PlayPreparationIntro()
    {
        PlayerInputController.I.SetBlockInput(true, true);
        CharacterActions.I.Stop();

        await DialogueService.I.Say(
            Actor.Longbeard,
            "За перевалом вчера была большая битва.");

        await DialogueService.I.Say(
            Actor.Oakling,
            "Кто победил?");

        await DialogueService.I.Say(
            Actor.Longbeard,
            "Пока не знаю. Но по звону железа точно победили кузнецы.");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Скоро сюда потянутся рыцари: доспехи мятые, мечи тупые, а кошельки ещё целые. Нам нужен <color={HighlightColor}>точильный круг</color>.");

        await DialogueService.I.Say(
            Actor.Oakling,
            "Он у нас хотя бы есть?");

        await DialogueService.I.Say(
            Actor.Longbeard,
            "Конечно нет. Иначе это был бы короткий рабочий день.");

        // Skipped when no build menu exists; the dialogue still continues.
        BuildingMenu.I?.AddBuildingForForge(grindstoneBuilding);

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Круг стоит <color={HighlightColor}>{grindstoneBuilding.MoneyCost} монет</color> и один кусок <color={HighlightColor}>песчаника</color>.");

        await DialogueService.I.Say(
            Actor.Oakling,
            $"У нас есть {grindstoneBuilding.MoneyCost} монет?");

        await DialogueService.I.Say(
            Actor.Longbeard,
            "У нас есть стойка заказов и оптимизм.");

        await DialogueService.I.Say(
            Actor.Oakling,
            "А песчаник тоже клиент принесёт?");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Если клиент — дерево. Следи за его <color={HighlightColor}>корнями</color>: они тянутся к песчанику. Ищи <color={ActionColor}>глубже 10 метров</color>.");

        await DialogueService.I.Say(
            Actor.Longbeard,
            $"Заработай деньги, добудь песчаник, затем подойди к <color={ActionColor}>чертёжному столу</color> и построй <color={HighlightColor}>точильный круг</color>.");

        PlayerInputController.I.SetBlockInput(false, true);
    }

    private async UniTask CompleteTwoRegularOrders()
    {
        // Without an order system the loop is skipped and the cutscene waits for the grindstone
        // directly.
        if (OrderSystem.I == null) return;

        completedPreparationOrders.Clear();
        // Subscribed before the loop. The finally block unsubscribes even when the delay is
        // cancelled by destruction.
        OrderSystem.I.CompletedDetailed += OnOrderCompleted;

        try
        {
            // Polls every 250 ms, respawning whichever order is missing. The loop ends once both
            // are completed or a grindstone appears.
            while (!ArePreparationOrdersCompleted() && FindPlacedGrindstone() == null)
            {
                EnsureRegularOrderAvailable(horseshoeOrder);
                EnsureRegularOrderAvailable(axeOrder);

                await UniTask.Delay(
                    250,
                    cancellationToken: destroyCancellationToken);
            }
        }
        finally
        {
            if (OrderSystem.I != null)
            {
                OrderSystem.I.CompletedDetailed -= OnOrderCompleted;
            }
        }

        // If the loop ended because the grindstone was built first, the follow-up dialogue is
        // skipped.
        if (!ArePreparationOrdersCompleted()) return;

        PlayerInputController.I.SetBlockInput(true, true);
        CharacterActions.I.Stop();

        await DialogueService.I.Say(
            Actor.Longbeard,
            "Подковы проданы, топор отдан. Вот теперь у нас есть капитал, ответственность и новая причина спуститься в шахту.");

        await DialogueService.I.Say(
            Actor.Oakling,
            "Из трёх вещей мне не нравится ответственность.");

        PlayerInputController.I.SetBlockInput(false, true);
    }

    private void EnsureRegularOrderAvailable(CraftOrder order)
    {
        // Skips null orders, completed orders, a missing manager and orders already active, so an
        // order is not spawned twice.
        if (order == null ||
            completedPreparationOrders.Contains(order) ||
            RegularOrderManager.I == null ||
            RegularOrderManager.I.HasActiveOrder(order))
        {
            return;
        }

        RegularOrderManager.I.TrySpawnOrderNow(order);
    }

    private void OnOrderCompleted(CraftOrder order, OrderType orderType)
    {
        // Only Regular orders that match one of the two preparation orders are recorded.
        if (orderType != OrderType.Regular || order == null)
            return;

        if (order == horseshoeOrder || order == axeOrder)
        {
            completedPreparationOrders.Add(order);
        }
    }

    private bool ArePreparationOrdersCompleted()
    {
        // An unassigned order counts as done; with both unassigned, the loop ends at once.
        bool horseshoesReady = horseshoeOrder == null ||
                               completedPreparationOrders.Contains(horseshoeOrder);
        bool axeReady = axeOrder == null || completedPreparationOrders.Contains(axeOrder);

        return horseshoesReady && axeReady;
    }

    private async UniTask<Grindstone> WaitForGrindstone()
    {
        var grindstone = FindPlacedGrindstone();
        if (grindstone != null) return grindstone;

        // The assignment inside the predicate keeps the instance found on the frame the wait ends.
        await UniTask.WaitUntil(
            () => (grindstone = FindPlacedGrindstone()) != null,
            cancellationToken: destroyCancellationToken);

        return grindstone;
    }

    private Grindstone FindPlacedGrindstone()
    {
        if (BuildingSystem.I != null)
        {
            // First tries the placed instance of the grindstone building, searching its children
            // including inactive ones.
            var instance = BuildingSystem.I.GetPlacedBuildingInstance(grindstoneBuilding);
            if (instance != null)
            {
                var grindstone = instance.GetComponentInChildren<Grindstone>(true);
                if (grindstone != null) return grindstone;
            }
        }

        // Fallback: the first active and enabled Grindstone anywhere in the scene, not necessarily
        // the one built from grindstoneBuilding.
        var grindstones = FindObjectsByType<Grindstone>(
            FindObjectsInactive.Exclude,
            FindObjectsSortMode.None);
        foreach (var grindstone in grindstones)
        {
            if (grindstone.isActiveAndEnabled)
                return grindstone;
        }

        return null;
    }

    private static async UniTask AnnounceKnight()
    {
        // Input stays blocked for the whole announcement and is returned before the knight
        // arrives.
        PlayerInputController.I.SetBlockInput(true, true);
        CharacterActions.I.Stop();

        await DialogueService.I.Say(
            Actor.Longbeard,
            "Круг стоит! А вот и первый звон доспехов. Постарайся не спрашивать рыцаря, кто победил.");

        await DialogueService.I.Say(
            Actor.Oakling,
            "Почему?");

        await DialogueService.I.Say(
            Actor.Longbeard,
            "Если он проиграл — обидится. Если победил — попросит скидку.");

        PlayerInputController.I.SetBlockInput(false, true);
    }

    private async UniTask PlayKnightOrder()
    {
        if (customerKnight == null) return;

        if (!await OrderCounter.I.ReceiveCustomer(customerKnight))
            return;

        // Same pattern as the other customers: the counter is highlighted until the knight's
        // cutscene is playing or finished, then the code waits for it to finish.
        using (TutorialObjectHighlight.Show(OrderCounter.I))
        {
            await UniTask.WaitUntil(() =>
                customerKnight.CurrentCutscene != null &&
                (customerKnight.CurrentCutscene.IsPlaying ||
                 customerKnight.CurrentCutscene.IsFinished),
                cancellationToken: destroyCancellationToken);
        }

        await UniTask.WaitUntil(() =>
            customerKnight.CurrentCutscene != null &&
            customerKnight.CurrentCutscene.IsFinished,
            cancellationToken: destroyCancellationToken);

        // Release is not awaited; PlayCutscene ends right after.
        OrderCounter.I.ReleaseCustomer(customerKnight).Forget();
    }
}
