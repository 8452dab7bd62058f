/*
 * Shows a popup panel for upgrade events from the miner, the lantern, the inventory and the
 * character, and for a one-time full-inventory hint. Handlers format the text and queue it through
 * Show. Update takes one entry at a time while idle, fades and scales the panel in, holds it,
 * fades it out, then waits a pause before the next entry. All timing uses unscaled time, so it
 * keeps running when Time.timeScale is zero.
 */
using System.Collections.Generic;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class UpgradeNotifications : MonoBehaviour
{
    [SerializeField] private PlayerMiner playerMiner;
    [SerializeField] private PlayerLantern playerLantern;
    [SerializeField] private Inventory inventory;
    [SerializeField] private CharacterMain character;
    [SerializeField] private CanvasGroup panel;
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text details;
    [SerializeField] private Sprite pickaxeIcon;
    [SerializeField] private Sprite lanternIcon;
    [SerializeField] private Sprite inventoryIcon;
    [SerializeField] private Sprite bootsIcon;
    [SerializeField, Min(0.01f)] private float showDuration = 0.3f;
    [SerializeField, Min(0f)] private float visibleDuration = 2.5f;
    [SerializeField, Min(0.01f)] private float hideDuration = 0.25f;
    [SerializeField, Min(0f)] private float notificationPause = 0.2f;

    /// <summary>
    /// Entries waiting to be shown, oldest first. The queue is cleared on disable, so nothing stale
    /// appears after re-enabling.
    /// </summary>
    private readonly Queue<(Sprite sprite, string name, string description)> pending = new();
    private float elapsed;
    /// <summary>
    /// The countdown keeps falling below zero while idle. That is harmless, because only a positive
    /// value holds back the next entry.
    /// </summary>
    private float pauseRemaining;
    /// <summary>
    /// Update takes a new entry only while this is false.
    /// </summary>
    private bool showing;
    private bool inventoryFullHintShown;
    /// <summary>
    /// The scale is saved in Awake and used as the base for the grow-in, so the animated scale
    /// never builds on itself.
    /// </summary>
    private Vector3 baseScale;

    public static UpgradeNotifications I { get; private set; }


    private void Awake()
    {
        // The last instance to wake becomes the static reference. OnDestroy clears it only if it
        // still points here.
        I = this;
        baseScale = panel.transform.localScale;
        // The panel starts hidden and ignores input. Its object is switched on only while an entry
        // is shown.
        panel.alpha = 0f;
        panel.interactable = false;
        panel.blocksRaycasts = false;
        panel.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (I == this)
            I = null;
    }

    private void OnEnable()
    {
        // Removing handlers before adding them keeps each one attached only once. Removing a
        // handler that was never added does nothing.
        SetSubscriptions(false);
        SetSubscriptions(true);
    }

    private void OnDisable()
    {
        SetSubscriptions(false);
        // Resetting the queue and the idle state lets a re-enabled component start with no backlog
        // and no pause.
        pending.Clear();
        showing = false;
        pauseRemaining = 0f;
        panel.gameObject.SetActive(false);
    }

    private void SetSubscriptions(bool subscribe)
    {
        // Each source reference is optional, and null ones are skipped both when subscribing and
        // when unsubscribing.
        if (subscribe)
        {
            if (playerMiner != null)
                playerMiner.Upgraded += OnPickaxeUpgraded;
            if (playerLantern != null)
                playerLantern.Upgraded += OnLanternUpgraded;
            if (inventory != null)
                inventory.Upgraded += OnInventoryUpgraded;
            if (character != null)
                character.JumpHeightUpgraded += OnJumpHeightUpgraded;
            return;
        }

        if (playerMiner != null)
            playerMiner.Upgraded -= OnPickaxeUpgraded;
        if (playerLantern != null)
            playerLantern.Upgraded -= OnLanternUpgraded;
        if (inventory != null)
            inventory.Upgraded -= OnInventoryUpgraded;
        if (character != null)
            character.JumpHeightUpgraded -= OnJumpHeightUpgraded;
    }

    /// <summary>
    /// Ставит уведомление в очередь; уведомления показываются по одному
    /// в порядке поступления.
    /// </summary>
    public void Show(Sprite sprite, string name, string description)
    {
        // While inactive, entries are dropped instead of queued. Entries without a name are
        // ignored, but a null sprite or description is allowed.
        if (!isActiveAndEnabled || string.IsNullOrEmpty(name))
            return;

        pending.Enqueue((sprite, name, description));
    }

    private void OnPickaxeUpgraded(int previous, int current)
    {
        // The text also shows the pickaxe power before and after, taken from PlayerMiner's static
        // lookup for each level.
        Show(pickaxeIcon, "Кирка",
            $"Уровень {previous} → {current}{GetAdditionalLevelsText(previous, current)}\n" +
            $"Сила удара: {PlayerMiner.GetPickaxePowerForLevel(previous)} → " +
            $"{PlayerMiner.GetPickaxePowerForLevel(current)}");
    }

    private void OnLanternUpgraded(int previous, int current)
    {
        Show(lanternIcon, "Фонарь",
            $"Уровень {previous} → {current}{GetAdditionalLevelsText(previous, current)}\n" +
            $"Время работы: {PlayerLantern.GetDurationSecondsForLevel(previous)} → " +
            $"{PlayerLantern.GetDurationSecondsForLevel(current)} сек.");
    }

    private void OnInventoryUpgraded(int previous, int current) =>
        Show(inventoryIcon, "Инвентарь",
            $"Вместимость: {previous} → {current}{GetAdditionalLevelsText(previous, current, "ячеек")}");

    /// <summary>
    /// Показывает уведомление о переполнении только один раз за время жизни компонента.
    /// </summary>
    public void ShowInventoryFullHint()
    {
        // The flag is never reset, so the full-bag hint appears at most once per component
        // lifetime. While disabled Show ignores the hint, so the flag stays unset.
        if (inventoryFullHintShown || !isActiveAndEnabled)
            return;

        inventoryFullHintShown = true;
        Show(inventoryIcon, "Сумка заполнена",
            "Больше предметов не помещается.\n" +
            "Вместимость можно увеличить у стойки снаряжения.");
    }

    private void OnJumpHeightUpgraded(int previous, int current) =>
        Show(bootsIcon, "Сапоги-высокопрыги",
            $"Уровень прыжка: {previous} → {current}{GetAdditionalLevelsText(previous, current)}");

    private static string GetAdditionalLevelsText(int previous, int current, string unit = "уровней")
    {
        // Example: going from 2 to 5 adds a line with 3. A change of one or less, including a
        // decrease, adds nothing.
        int additionalLevels = current - previous;
        return additionalLevels <= 1 ? string.Empty : $"\nПолучено {unit}: {additionalLevels}";
    }

    private void Update()
    {
        if (!showing)
        {
            // The pause counts down only while idle, so the gap starts after the previous panel is
            // hidden.
            pauseRemaining -= Time.unscaledDeltaTime;
            if (pauseRemaining > 0 || pending.Count == 0)
                return;

            var next = pending.Dequeue();
            icon.sprite = next.sprite;
            // The image is turned off when an entry has no sprite, so no empty box appears.
            icon.enabled = next.sprite != null;
            title.text = next.name.ToUpperInvariant();
            details.text = next.description;
            elapsed = 0f;
            showing = true;
            panel.alpha = 0f;
            panel.gameObject.SetActive(true);
        }

        elapsed += Time.unscaledDeltaTime;
        // Durations are floored again here because the Min attributes do not stop values set from
        // code, and a zero would divide by zero below.
        float appear = Mathf.Max(0.01f, showDuration);
        float disappear = Mathf.Max(0.01f, hideDuration);
        float hideStart = appear + Mathf.Max(0f, visibleDuration);
        // Phase rises from 0 to 1 during the show time, stays at 1 until hideStart, then falls to 0
        // over the hide time. With the defaults: 0.3 s in, 2.5 s held, gone at 3.05 s.
        float phase = elapsed < appear
            ? Mathf.Clamp01(elapsed / appear)
            : 1f - Mathf.Clamp01((elapsed - hideStart) / disappear);
        // SmoothStep eases both the fade and the scale, so their motion starts and ends gently.
        float eased = Mathf.SmoothStep(0f, 1f, phase);

        panel.alpha = eased;
        // The panel grows from 94% to full size as it fades in, and shrinks back as it fades out.
        panel.transform.localScale = baseScale * Mathf.Lerp(0.94f, 1f, eased);

        // The panel stays active until the fade-out has run its full length. Then it is switched
        // off and the pause before the next entry begins.
        if (elapsed < hideStart + disappear)
            return;

        panel.gameObject.SetActive(false);
        showing = false;
        pauseRemaining = notificationPause;
    }
}
