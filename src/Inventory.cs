/*
 * Player inventory singleton built on ItemStorage. It adds a slot grid, a window that can be
 * toggled, capacity upgrades capped at 9, and sound, vibration and shake feedback when full. Every
 * storage change goes through OnChanged, which raises Changed first and then redraws the slots
 * from Stacks in order. An upgrade raises capacity, clones the missing slot objects, refreshes,
 * and then reports the old and new capacity through Upgraded.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Inventory : ItemStorage<Inventory>
{
    public const int MaxInventoryCapacity = 9;
    private const float FullShakeDuration = 0.22f;
    private const float FullShakeStrength = 12f;

    [Header("UI")]
    [SerializeField] private GameObject inventoryWindow;
    [SerializeField] private Transform slotsRoot;
    [SerializeField] private GameObject slotTemplate;

    private readonly List<GameObject> slots = new();
    private Coroutine fullShakeCoroutine;
    private Vector2 inventoryWindowStartPosition;

    public event System.Action<int, int> Upgraded;

    protected override void Awake()
    {
        // The base Awake runs first; slots are then built for the serialized capacity and drawn
        // once.
        base.Awake();
        BuildSlots();
        Refresh();
    }

    public void ToggleInventory()
    {
        inventoryWindow.SetActive(!inventoryWindow.activeSelf);
    }

    public void OpenInventory()
    {
        inventoryWindow.SetActive(true);
    }

    public void CloseInventory()
    {
        inventoryWindow.SetActive(false);
    }

    public void PlayFullFeedback()
    {
        Singleton<SoundManager>.I?.PlaySound(SoundID.Error);
        GamepadVibration.PlayInventoryFull();

        if (inventoryWindow == null || inventoryWindow.transform is not RectTransform window) return;
        // A running shake is stopped and the window snapped back first; otherwise the new shake
        // would take the shaken offset as its rest point.
        if (fullShakeCoroutine != null)
        {
            StopCoroutine(fullShakeCoroutine);
            window.anchoredPosition = inventoryWindowStartPosition;
        }
        inventoryWindowStartPosition = window.anchoredPosition;
        fullShakeCoroutine = StartCoroutine(ShakeInventoryWindow(window));
    }

    public void DiscardAll()
    {
        Clear();
    }

    public bool UpgradeInventory()
    {
        return UpgradeInventoryBy(1);
    }

    public bool UpgradeInventory(int targetCapacity)
    {
        // Shrinking, equal or above-cap targets are rejected before any state changes.
        if (targetCapacity <= Capacity || targetCapacity > MaxInventoryCapacity) return false;

        int oldCapacity = Capacity;
        // TrySetCapacity also refuses a target below the current stack count.
        if (!TrySetCapacity(targetCapacity)) return false;
        BuildSlots();
        // Goes through OnChanged rather than Refresh, so Changed listeners also hear about the
        // upgrade.
        OnChanged();
        Upgraded?.Invoke(oldCapacity, Capacity);
        return true;
    }

    public bool UpgradeInventoryBy(int additionalLevels)
    {
        if (additionalLevels <= 0 || Capacity >= MaxInventoryCapacity) return false;
        // The target is clamped to the cap: with capacity 7 and additionalLevels 5, 5 >= 2, so the
        // target is 9.
        int targetCapacity = additionalLevels >= MaxInventoryCapacity - Capacity
            ? MaxInventoryCapacity
            : Capacity + additionalLevels;
        return UpgradeInventory(targetCapacity);
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        Refresh();
    }

    private void BuildSlots()
    {
        slotTemplate.SetActive(false);
        // Starts at slots.Count, so only missing slots are cloned and existing ones are never
        // removed.
        for (int i = slots.Count; i < Capacity; i++)
        {
            GameObject go = Instantiate(slotTemplate, slotsRoot);
            go.name = $"Slot {i + 1}";
            go.SetActive(true);
            slots.Add(go);
        }
    }

    private void Refresh()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            UIScope scope = slots[i].GetComponent<UIScope>();
            Image icon = scope.Image("Icon");
            TMP_Text amount = scope.Text("Amount");

            // Slots past the last stack are shown empty.
            if (i >= Stacks.Count)
            {
                icon.gameObject.SetActive(false);
                amount.gameObject.SetActive(false);
                continue;
            }

            var stack = Stacks[i];
            icon.sprite = stack.item.Icon;
            icon.gameObject.SetActive(true);
            amount.text = stack.amount.ToString();
            amount.gameObject.SetActive(true);
        }
    }

    private IEnumerator ShakeInventoryWindow(RectTransform window)
    {
        for (float elapsed = 0f; elapsed < FullShakeDuration; elapsed += Time.unscaledDeltaTime)
        {
            // The offset shrinks linearly to zero, so the shake dies out over 0.22 s of unscaled
            // time.
            float fade = 1f - elapsed / FullShakeDuration;
            window.anchoredPosition = inventoryWindowStartPosition + Random.insideUnitCircle * FullShakeStrength * fade;
            yield return null;
        }

        window.anchoredPosition = inventoryWindowStartPosition;
        fullShakeCoroutine = null;
    }
}
