/*
 * Generic singleton item container used by both the inventory and storage. Items live in an
 * ordered list of stacks; each stack holds one item and a per-unit quality list kept the same
 * length as its amount. Adds first top up existing stacks of the item and then open new ones
 * capped at MaxStackSize, while removals drain from the last stack backward. TryAdd runs CanAdd
 * and TryRemove runs Has before changing anything, and each change ends in the overridable
 * OnChanged. DefaultExecutionOrder(-1000) makes its Awake run ahead of scripts on the default
 * order.
 */
using System;
using System.Collections.Generic;
using Core.Foundation;
using UnityEngine;

[DefaultExecutionOrder(-1000)]
public abstract class ItemStorage<T> : SingletonMono<T> where T : ItemStorage<T>
{
    [Header("Storage")]
    [SerializeField] private int capacity = 20;
    [SerializeField] protected List<Stack> stacks = new();

    [Serializable]
    public class Stack
    {
        public Item item;
        public int amount;
        /// <summary>
        /// One quality per unit, in the order the units were added; EnsureQualityEntries brings it
        /// back in line when amount has been set directly.
        /// </summary>
        [SerializeField] private List<ItemQualityData> unitQualities = new();

        public ItemQualityData Quality
        {
            get
            {
                ItemQualityData quality = default;
                // Folds the qualities of all units with Combine, starting from default; units with
                // no recorded quality count as default.
                for (int i = 0; i < amount; i++) quality = quality.Combine(GetQuality(i));
                return quality;
            }
        }

        internal void Add(ItemQualityData quality)
        {
            EnsureQualityEntries();
            unitQualities.Add(quality);
            amount++;
        }

        /// <summary>
        /// Takes the newest unit, so units leave a stack last in, first out. Callers need amount
        /// above zero.
        /// </summary>
        internal ItemQualityData RemoveLast()
        {
            EnsureQualityEntries();
            int index = amount - 1;
            ItemQualityData quality = unitQualities[index];
            unitQualities.RemoveAt(index);
            amount--;
            return quality;
        }

        internal List<ItemQualityData> CopyQualities()
        {
            EnsureQualityEntries();
            return new List<ItemQualityData>(unitQualities);
        }

        private ItemQualityData GetQuality(int index)
        {
            return index >= 0 && index < unitQualities.Count ? unitQualities[index] : default;
        }

        /// <summary>
        /// Pads with default or trims from the end until there is one entry per unit; amount 3 with
        /// 1 entry gains two defaults.
        /// </summary>
        private void EnsureQualityEntries()
        {
            unitQualities ??= new List<ItemQualityData>();
            while (unitQualities.Count < amount) unitQualities.Add(default);
            while (unitQualities.Count > amount) unitQualities.RemoveAt(unitQualities.Count - 1);
        }
    }

    public event Action Changed;

    public int Capacity => capacity;

    public IReadOnlyList<Stack> Stacks => stacks;

    public bool DebugAdd(Item item, int amount)
    {
        // Skips CanAdd, then grows capacity to the stack count if the add went past it, so debug
        // adds are never refused for space.
        if (item == null || amount <= 0 || item.MaxStackSize <= 0) return false;

        bool result = TryAddInternal(item, amount, static _ => default);
        if (stacks.Count > capacity)
        {
            capacity = stacks.Count;
            OnChanged();
        }
        return result;
    }

    public bool TryAdd(Item item, int amount = 1)
    {
        return TryAdd(item, amount, default);
    }

    public bool TryAdd(Item item, int amount, ItemQualityData quality)
    {
        if (item == null || amount <= 0) return false;
        if (!CanAdd(item, amount)) return false;
        // Every added unit gets the same quality.
        return TryAddInternal(item, amount, _ => quality);
    }

    public bool TryAdd(Item item, IReadOnlyList<ItemQualityData> qualities)
    {
        if (item == null || qualities == null || qualities.Count == 0) return false;
        if (!CanAdd(item, qualities.Count)) return false;
        // Unit i of the add takes qualities[i], and the number of qualities is the amount.
        return TryAddInternal(item, qualities.Count, index => qualities[index]);
    }

    private bool TryAddInternal(Item item, int amount, Func<int, ItemQualityData> getQuality)
    {
        // The index runs on across both loops, so qualities are used in order over partly filled
        // stacks and then new ones.
        int qualityIndex = 0;
        foreach (var s in stacks)
        {
            if (s.item != item) continue;
            if (s.amount >= item.MaxStackSize) continue;

            int free = item.MaxStackSize - s.amount;
            int part = Mathf.Min(amount, free);
            for (int i = 0; i < part; i++) s.Add(getQuality(qualityIndex++));
            amount -= part;

            // Returns as soon as existing stacks take everything.
            if (amount == 0) { OnChanged(); return true; }
        }

        while (amount > 0)
        {
            // With MaxStackSize 10 and no room left in old stacks, 25 units make new stacks of 10,
            // 10 and 5.
            int part = Mathf.Min(amount, item.MaxStackSize);
            var s = new Stack { item = item };
            for (int i = 0; i < part; i++) s.Add(getQuality(qualityIndex++));
            stacks.Add(s);
            amount -= part;
        }

        OnChanged();
        return true;
    }

    public bool TryRemove(Item item, int amount = 1)
    {
        return TryRemove(item, amount, out _);
    }

    public bool TryRemove(Item item, int amount, out List<ItemQualityData> removedQualities)
    {
        removedQualities = new List<ItemQualityData>();
        if (item == null || amount <= 0) return false;
        // The total is checked first, so a removal never happens only in part.
        if (!Has(item, amount)) return false;

        // Walks from the last stack, so the most recently added stacks of the item drain first;
        // going backward keeps RemoveAt of an emptied stack from skipping one.
        for (int i = stacks.Count - 1; i >= 0; i--)
        {
            var s = stacks[i];
            if (s.item != item) continue;

            int part = Mathf.Min(amount, s.amount);
            for (int q = 0; q < part; q++) removedQualities.Add(s.RemoveLast());
            amount -= part;
            if (s.amount == 0) stacks.RemoveAt(i);
            if (amount == 0)
            {
                OnChanged();
                return true;
            }
        }

        return true;
    }

    public bool Has(Item item, int amount = 1) => GetAmount(item) >= amount;

    public int GetAmount(Item item)
    {
        int sum = 0;
        foreach (var s in stacks) if (s.item == item) sum += s.amount;
        return sum;
    }

    public void TransferAllTo<TTarget>(TTarget target) where TTarget : ItemStorage<TTarget>
    {
        // Moves whole stacks with their qualities; a stack the target cannot take stays here. The
        // stack leaves before the target takes it, so a recount on the target's change sees it once.
        for (int i = stacks.Count - 1; i >= 0; i--)
        {
            var s = stacks[i];
            stacks.RemoveAt(i);
            if (!target.TryAdd(s.item, s.CopyQualities()))
                stacks.Insert(i, s);
        }
        OnChanged();
    }

    protected void Clear()
    {
        stacks.Clear();
        OnChanged();
    }
    protected bool TrySetCapacity(int value)
    {
        // Values below 1 become 1; the change is refused when it would do nothing or leave fewer
        // slots than current stacks.
        value = Mathf.Max(1, value);
        if (capacity == value || value < stacks.Count) return false;

        capacity = value;
        return true;
    }

    /// <summary>
    /// Single hook for every change; Inventory overrides it to redraw its slots as well.
    /// </summary>
    protected virtual void OnChanged() => Changed?.Invoke();
    
    /// <summary>
    /// Room counts the headroom in this item's stacks plus a full MaxStackSize for each free slot;
    /// capacity 5 with 3 stacks, one holding 7 of a 10-stack item, gives 3 + 2 × 10 = 23.
    /// </summary>
    public bool CanAdd(Item item, int amount = 1)
    {
        int free = 0;

        foreach (var stack in stacks)
        {
            if (stack.item == item)
                free += item.MaxStackSize - stack.amount;
        }

        // Clamped so that a list with more stacks than capacity never counts negative slots.
        int freeSlots = Mathf.Max(0, capacity - stacks.Count);
        free += freeSlots * item.MaxStackSize;

        return free >= amount;
    }
}
