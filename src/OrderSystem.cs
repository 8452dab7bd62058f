/*
 * Tracks a single active crafting order, keeps its progress in step with the combined item counts
 * of Inventory and Storage, and completes it by removing the required items and paying out
 * rewards. Change events from Inventory and Storage drive RefreshProgress, while OnItemCrafted
 * records craft quality and refreshes objectives after each craft. An order must be started with
 * TryStartOrder before either completion path can succeed, and both paths share the
 * completingOrder flag to block nested completion while items are being moved. Listeners learn of
 * updates through Changed, Completed and CompletedDetailed, and async callers can await readiness
 * or completion.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Core.Foundation;
using UnityEngine;

public class OrderSystem : Core.Infrastructure.Foundation.Singleton<OrderSystem>
{
    /// <summary>
    /// While true, CompleteOrder returns false, so listeners reacting to item changes
    /// mid-completion cannot start a second completion.
    /// </summary>
    private bool completingOrder;

    public ActiveOrder CurrentOrder { get; private set; }
    public CraftQuality LastCompletedQuality { get; private set; } = CraftQuality.Standard;
    public int LastCompletedMoneyReward { get; private set; }

    public event Action Changed;
    public event Action<CraftOrder> Completed;
    public event Action<CraftOrder, OrderType> CompletedDetailed;

    /// <summary>
    /// Subscriptions happen only here, so a singleton that does not exist yet at Start is never
    /// observed.
    /// </summary>
    private void Start()
    {
        if (Inventory.I != null)
        {
            Inventory.I.Changed += OnItemsChanged;
        }

        if (Storage.I != null)
        {
            Storage.I.Changed += OnItemsChanged;
        }
    }

    protected override void OnDestroy()
    {
        if (Inventory.I != null)
        {
            Inventory.I.Changed -= OnItemsChanged;
        }

        if (Storage.I != null)
        {
            Storage.I.Changed -= OnItemsChanged;
        }

        base.OnDestroy();
    }

    public bool TryStartOrder(CraftOrder order, OrderType type)
    {
        // Only one order at a time; a new order is refused until the current one is cleared by
        // completion.
        if (CurrentOrder != null || order == null || order.Result == null)
        {
            return false;
        }

        CurrentOrder = new ActiveOrder(order, type);
        // Progress starts from items already owned, so owning 3 of a 5-item order begins at 3.
        CurrentOrder.SetProgress(GetOwnedAmount(order.Result));
        CurrentOrder.RefreshObjectives(GetOwnedAmount, null);
        Changed?.Invoke();
        return true;
    }

    public void OnItemCrafted(Item item, CraftRecipe recipe, float qualityScore)
    {
        if (CurrentOrder == null)
        {
            return;
        }

        bool qualityChanged = CurrentOrder.RecordCraftQuality(recipe, qualityScore);
        bool progressChanged = false;

        bool objectivesChanged = CurrentOrder.RefreshObjectives(GetOwnedAmount, recipe);

        // Progress is recomputed only when the crafted item is the order's result; other crafts
        // update only quality and objectives.
        if (CurrentOrder.Order.Result == item)
        {
            progressChanged = RefreshProgress();
        }

        // RefreshProgress already raises Changed when it reports a change, so this avoids firing
        // the event twice.
        if ((qualityChanged || objectivesChanged) && !progressChanged)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// A missing Inventory or Storage counts as zero.
    /// </summary>
    public int GetOwnedAmount(Item item)
    {
        int amount = 0;

        if (Inventory.I != null)
        {
            amount += Inventory.I.GetAmount(item);
        }

        if (Storage.I != null)
        {
            amount += Storage.I.GetAmount(item);
        }

        return amount;
    }

    public ProductionPlan GetProductionPlan(ActiveOrder activeOrder = null)
    {
        // Defaults to the current order; with no order at all, the plan is built with no
        // production, no result and zero remaining.
        activeOrder ??= CurrentOrder;

        if (activeOrder == null)
        {
            return ProductionPlanner.Build(null, null, 0, GetOwnedAmount);
        }

        return ProductionPlanner.Build(
            activeOrder.Order.Production,
            activeOrder.Order.Result,
            activeOrder.Remaining,
            GetOwnedAmount);
    }

    public bool CompleteOrder()
    {
        return CompleteOrder(false);
    }

    public bool DebugCompleteOrder(ActiveOrder expectedOrder)
    {
        if (expectedOrder == null || CurrentOrder != expectedOrder || completingOrder
            || Storage.I == null || ForgeManager.I == null)
        {
            return false;
        }

        // Only the shortfall is added: an order of 5 with 2 owned adds 3, while owning 7 adds 0.
        int amountToAdd = Mathf.Max(0, expectedOrder.Order.Amount - GetOwnedAmount(expectedOrder.Order.Result));

        completingOrder = true;
        try
        {
            if (amountToAdd > 0 && !Storage.I.DebugAdd(expectedOrder.Order.Result, amountToAdd))
            {
                return false;
            }
        }
        finally
        {
            completingOrder = false;
        }

        expectedOrder.SetProgress(expectedOrder.Order.Amount);
        // The flag is reset below if completion then fails, so a failed attempt does not leave the
        // order marked.
        expectedOrder.WasDebugCompleted = true;
        bool completed = CompleteOrder(true);
        if (!completed)
        {
            expectedOrder.WasDebugCompleted = false;
        }

        return completed;
    }

    private bool CompleteOrder(bool debugCompletion)
    {
        if (CurrentOrder == null || completingOrder)
        {
            return false;
        }

        if (!CurrentOrder.IsReady)
        {
            return false;
        }

        CraftOrder order = CurrentOrder.Order;
        OrderType orderType = CurrentOrder.Type;
        Item result = order.Result;
        // Kept before CurrentOrder is cleared so the debug path can still set its progress
        // afterwards.
        ActiveOrder expectedOrder = CurrentOrder;
        completingOrder = true;

        try
        {
            if (!TryRemoveOwned(result, order.Amount, out ItemQualityData removedQuality))
            {
                return false;
            }

            // Quality comes from the removed items' combined data; if that has no value, the score
            // recorded from crafts is used instead.
            CraftQuality completedQuality = CraftQualityUtility.FromScore(
                removedQuality.HasValue ? removedQuality.Score : expectedOrder.QualityScore);
            // The base reward is scaled by the quality multiplier and rounded, e.g. 100 with a
            // multiplier of 1.5 pays 150.
            int moneyReward = Mathf.RoundToInt(order.MoneyReward
                                               * CraftQualityUtility.GetRewardMultiplier(completedQuality));
            LastCompletedQuality = completedQuality;
            LastCompletedMoneyReward = moneyReward;
            // Cleared before the events fire, so handlers and WaitForComplete see no active order
            // and a handler may start a new one.
            CurrentOrder = null;

            if (debugCompletion)
            {
                expectedOrder.SetProgress(order.Amount);
            }

            if (moneyReward > 0)
            {
                ForgeManager.I.Money += moneyReward;
            }

            if (order.Reward != null)
            {
                if (debugCompletion)
                {
                    Storage.I.DebugAdd(order.Reward, order.RewardAmount);
                }
                else
                {
                    // The result of TryAdd is not checked, so the order still counts as completed
                    // if the reward cannot be stored.
                    Storage.I.TryAdd(order.Reward, order.RewardAmount);
                }
            }

            Completed?.Invoke(order);
            CompletedDetailed?.Invoke(order, orderType);
            Changed?.Invoke();
            Core.Infrastructure.Foundation.Singleton<SoundManager>.I?.PlaySound(SoundID.Sell);

            return true;
        }
        finally
        {
            // Runs on every exit, including early returns, so the flag never stays set.
            completingOrder = false;
        }
    }

    private void OnItemsChanged()
    {
        RefreshProgress();
    }

    /// <summary>
    /// Returns whether Changed was raised, letting OnItemCrafted skip its own notification.
    /// </summary>
    private bool RefreshProgress()
    {
        if (CurrentOrder == null)
        {
            return false;
        }

        Item result = CurrentOrder.Order.Result;
        bool objectivesChanged = CurrentOrder.RefreshObjectives(GetOwnedAmount, null);
        bool progressChanged = CurrentOrder.SetProgress(GetOwnedAmount(result));
        if (!progressChanged && !objectivesChanged)
        {
            return false;
        }

        Changed?.Invoke();
        return true;
    }

    private bool TryRemoveOwned(Item item, int amount, out ItemQualityData removedQuality)
    {
        removedQuality = default;

        // The combined total is checked first so no partial removal is attempted when the player
        // is short.
        if (GetOwnedAmount(item) < amount)
        {
            return false;
        }

        // Storage is drained first and the rest comes from Inventory: needing 5 with 3 in storage
        // takes 3 from storage and 2 from the inventory.
        int storageAmount = Storage.I != null ? Mathf.Min(Storage.I.GetAmount(item), amount) : 0;
        List<ItemQualityData> storageQualities = null;

        if (storageAmount > 0)
        {
            if (!Storage.I.TryRemove(item, storageAmount, out storageQualities))
            {
                return false;
            }

            removedQuality = removedQuality.Combine(ItemQualityData.Combine(storageQualities));
        }

        int remainingAmount = amount - storageAmount;
        if (remainingAmount > 0)
        {
            if (!Inventory.I.TryRemove(item, remainingAmount, out List<ItemQualityData> inventoryQualities))
            {
                // On failure the storage items are put back with their quality data and the out
                // value is reset, undoing the partial removal.
                if (storageQualities != null)
                {
                    Storage.I.TryAdd(item, storageQualities);
                }

                removedQuality = default;
                return false;
            }

            removedQuality = removedQuality.Combine(ItemQualityData.Combine(inventoryQualities));
        }

        return true;
    }

    public async UniTask WaitForReady()
    {
        // The order is captured so waiting also ends if it stops being current, not only when it
        // becomes ready.
        ActiveOrder order = CurrentOrder;
        if (order == null)
        {
            return;
        }

        await UniTask.WaitUntil(() => CurrentOrder != order || order.IsReady);
    }

    public async UniTask WaitForComplete()
    {
        ActiveOrder order = CurrentOrder;
        if (order == null)
        {
            return;
        }

        // Ends as soon as this order is no longer current, which CompleteOrder causes by clearing
        // it.
        await UniTask.WaitUntil(() => CurrentOrder != order);
    }
}
