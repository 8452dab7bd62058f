/*
 * Turns inventory gains and equipment handouts into a short column of pop-up rows that fade in,
 * hold, fade out and slide into place. Requests from Show, from the building and lantern events,
 * and from inventory changes all go into one pending queue. FillVisibleSlots lets at most one out
 * per call, and only after the pacing delay has run out and a row is free. Update ages each row,
 * sets its alpha, returns expired views to a pool for reuse, then fills slots and lays the rows
 * out again. Inventory gains are found by comparing per-item totals against a snapshot that is
 * taken on enable and refreshed after each change.
 */
using System.Collections.Generic;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using GamePlay;
using UnityEngine;

/// <summary>
/// Всплывающие уведомления инвентаря: выдачи из оборудования и поднятые предметы.
/// </summary>
public sealed class DropNotifications : MonoBehaviour
{
    /// <summary>
    /// Upper bound on rows shown at once; FillVisibleSlots also clamps it to at least 1.
    /// </summary>
    [SerializeField, Min(1)] private int maxVisible = 5;
    [SerializeField, Min(0f)] private float spacing = 6f;
    [SerializeField, Min(0.01f)] private float fadeInDuration = 0.15f;
    [SerializeField, Min(0.01f)] private float rearrangeDuration = 0.25f;
    /// <summary>
    /// Minimum gap between two rows appearing; FillVisibleSlots raises it to the fade-in time and,
    /// when a sound manager exists, to the pickup sound length plus 0.05 s.
    /// </summary>
    [SerializeField, Min(0.01f)] private float notificationInterval = 0.4f;
    /// <summary>
    /// Full-alpha hold after the fade-in. With the defaults a row lives 0.15 + 2 + 0.6 = 2.75 s of
    /// unscaled time.
    /// </summary>
    [SerializeField, Min(0f)] private float visibleDuration = 2f;
    [SerializeField, Min(0.01f)] private float fadeOutDuration = 0.6f;

    [Header("Equipment")]
    [SerializeField] private BuildingPlayer buildingPlayer;
    [SerializeField] private PlayerLantern playerLantern;
    [SerializeField] private Sprite lanternIcon;

    [SerializeField] private NotificationDropUI template;

    /// <summary>
    /// Rows on screen, newest at index 0; a row's index also sets its target height in ArrangeRows.
    /// </summary>
    private readonly List<Entry> _active = new();
    private readonly Stack<NotificationDropUI> _pool = new();
    /// <summary>
    /// Notifications waiting for a free row or for the pacing delay; it is cleared on disable, so
    /// queued items are dropped, not shown later.
    /// </summary>
    private readonly Queue<(Sprite icon, string title, int amount)> _pending = new();
    /// <summary>
    /// Per-item totals as of the last inventory change, which OnInventoryChanged diffs against.
    /// </summary>
    private readonly Dictionary<Item, int> _amounts = new();
    /// <summary>
    /// Scratch dictionary reused for each recount, so a change does not allocate a new one.
    /// </summary>
    private readonly Dictionary<Item, int> _currentAmounts = new();
    private Inventory _inventory;
    /// <summary>
    /// Seconds of unscaled time left before the next pending notification may appear.
    /// </summary>
    private float nextNotificationDelay;

    public static DropNotifications I { get; private set; }

    private void Awake()
    {
        // Whichever instance ran Awake last holds the static handle; OnDestroy clears it only if
        // it still points here.
        I = this;
        // The template is only a clone source and row-height reference, so it stays hidden.
        template.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (I == this) I = null;
    }

    private void OnEnable()
    {
        _inventory = SingletonMono<Inventory>.I;
        if (_inventory != null)
        {
            // The snapshot is taken before subscribing, so items already held at enable do not pop
            // up as gains.
            ReadAmounts(_amounts);
            _inventory.Changed += OnInventoryChanged;
        }
        if (buildingPlayer != null)
            buildingPlayer.Received += OnBuildingReceived;

        if (playerLantern != null)
            playerLantern.Received += OnLanternReceived;
    }

    private void OnDisable()
    {
        if (_inventory != null)
            _inventory.Changed -= OnInventoryChanged;
        if (buildingPlayer != null)
            buildingPlayer.Received -= OnBuildingReceived;

        if (playerLantern != null)
            playerLantern.Received -= OnLanternReceived;

        _inventory = null;
        _amounts.Clear();
        _pending.Clear();
        nextNotificationDelay = 0f;
        // Active views go back to the pool hidden, so a later enable starts with an empty column.
        foreach (Entry entry in _active)
        {
            entry.View.gameObject.SetActive(false);
            _pool.Push(entry.View);
        }
        _active.Clear();
    }

    public void Show(Item item, int amount)
    {
        // Calls while disabled and amounts of zero or less are dropped rather than queued.
        if (!isActiveAndEnabled || item == null || amount <= 0) return;
        Show(item.Icon, item.Title, amount);
    }

    public void Show(Sprite icon, string title, int amount = 1)
    {
        if (!isActiveAndEnabled || string.IsNullOrEmpty(title) || amount <= 0) return;
        // Queued first; FillVisibleSlots then shows it at once if the delay is over and a row is
        // free.
        _pending.Enqueue((icon, title, amount));
        FillVisibleSlots();
    }

    private void OnBuildingReceived(Building building, int amount)
    {
        Show(building.Icon, building.Name, amount);
    }

    private void OnLanternReceived()
    {
        Show(lanternIcon, "Рудничный фонарь", 1);
    }

    private void Update()
    {
        // Unscaled time keeps notifications moving while the game is paused or slowed.
        nextNotificationDelay = Mathf.Max(0f, nextNotificationDelay - Time.unscaledDeltaTime);
        float fadeIn = Mathf.Max(0.01f, fadeInDuration);
        float fadeOut = Mathf.Max(0.01f, fadeOutDuration);
        // Durations are clamped again here so the divisions below never divide by zero.
        float visibleAt = fadeIn + Mathf.Max(0f, visibleDuration);

        // Walks backward so RemoveAt does not skip the entry after a removed one.
        for (int i = _active.Count - 1; i >= 0; i--)
        {
            Entry entry = _active[i];
            entry.Elapsed += Time.unscaledDeltaTime;
            if (entry.Elapsed >= visibleAt + fadeOut)
            {
                entry.View.gameObject.SetActive(false);
                _pool.Push(entry.View);
                _active.RemoveAt(i);
                continue;
            }

            // With the defaults, alpha is 0.5 at 0.075 s, 1 from 0.15 s to 2.15 s, and 1 - 0.3/0.6
            // = 0.5 at 2.45 s.
            float alpha = entry.Elapsed < fadeIn
                ? entry.Elapsed / fadeIn
                : 1f - Mathf.Clamp01((entry.Elapsed - visibleAt) / fadeOut);
            entry.View.SetAlpha(alpha);
        }

        FillVisibleSlots();
        ArrangeRows();
    }

    private void FillVisibleSlots()
    {
        // Shows one notification per call; the rest wait for later frames, which spaces them by
        // nextNotificationDelay.
        if (nextNotificationDelay > 0f || _active.Count >= Mathf.Max(1, maxVisible) || _pending.Count == 0)
        {
            return;
        }

        var (icon, title, amount) = _pending.Dequeue();
        // A pooled view is reused when there is one; a new clone is made under this object only
        // when the pool is empty.
        NotificationDropUI view = _pool.Count > 0 ? _pool.Pop() : Instantiate(template, transform);
        view.Show(icon, title, amount);
        // The new row starts at the top slot while older rows glide down one step in ArrangeRows.
        view.Rect.anchoredPosition = Vector2.zero;
        view.transform.SetAsLastSibling();
        // Inserting at index 0 shifts every older row's target down by one step.
        _active.Insert(0, new Entry { View = view });
        nextNotificationDelay = Mathf.Max(notificationInterval, fadeInDuration);

        if (Singleton<SoundManager>.I != null)
        {
            nextNotificationDelay = Mathf.Max(nextNotificationDelay,
                Singleton<SoundManager>.I.GetSoundDuration(SoundID.ItemPickup) + 0.05f);
            Singleton<SoundManager>.I.PlaySound(SoundID.ItemPickup);
        }
    }

    private void ArrangeRows()
    {
        // Row pitch is the template height plus spacing; for a 40-unit template with spacing 6 it
        // is 46, so row 2 aims at y = 92.
        float step = template.Rect.rect.height + spacing;
        for (int i = 0; i < _active.Count; i++)
        {
            Entry entry = _active[i];
            RectTransform rect = entry.View.Rect;
            // SmoothDamp keeps each row's velocity in its Entry, so rows ease toward their targets
            // over about rearrangeDuration instead of snapping.
            float y = Mathf.SmoothDamp(rect.anchoredPosition.y, i * step, ref entry.VerticalVelocity,
                Mathf.Max(0.01f, rearrangeDuration), Mathf.Infinity, Time.unscaledDeltaTime);
            rect.anchoredPosition = new Vector2(0f, y);
        }
    }

    private void OnInventoryChanged()
    {
        ReadAmounts(_currentAmounts);

        foreach (KeyValuePair<Item, int> current in _currentAmounts)
        {
            _amounts.TryGetValue(current.Key, out int previous);
            // Only increases show. A missing previous value counts as 0, so a newly held item
            // shows its whole total; decreases and items that are gone show nothing.
            if (current.Value > previous)
                Show(current.Key, current.Value - previous);
        }

        // The snapshot is refilled by copying, since _currentAmounts is reused on the next change.
        _amounts.Clear();
        foreach (KeyValuePair<Item, int> current in _currentAmounts)
            _amounts.Add(current.Key, current.Value);
    }

    private void ReadAmounts(Dictionary<Item, int> destination)
    {
        // Several stacks of one item sum into a single total; stacks of 10 and 3 give 13.
        destination.Clear();
        foreach (Inventory.Stack stack in _inventory.Stacks)
        {
            if (stack.item == null) continue;
            destination.TryGetValue(stack.item, out int amount);
            destination[stack.item] = amount + stack.amount;
        }
    }

    /// <summary>
    /// A class, not a struct, so changes made in Update and ArrangeRows land on the entry held in
    /// the list.
    /// </summary>
    private sealed class Entry
    {
        public NotificationDropUI View;
        public float Elapsed;
        public float VerticalVelocity;
    }
}
