/*
 * A singleton window where the player spends ForgeManager money on pickaxe, lantern and backpack
 * upgrades. Open records the equipment source and the player's miner and lantern, blocks player
 * input while remembering the previous block state, fits the layout to the root canvas, renders
 * the rows and registers a keyboard-navigation scope. Update fades and scales the window, closes
 * it when the source equipment is disabled, re-renders when a hash of money and levels changes,
 * and handles vertical navigation with key repeat plus confirm. Close only starts the fade-out;
 * FinishClose runs once the window is nearly transparent, restoring input and dropping every
 * reference.
 */
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[DefaultExecutionOrder(-1690)]
public sealed class EquipmentUpgradeUI : Singleton<EquipmentUpgradeUI>
{
    /// <summary>
    /// Row order is navigation order: selectedIndex indexes this list, and Start binds each row's
    /// click to its own index.
    /// </summary>
    [SerializeField] private List<EquipmentUpgradeItemView> items = new();
    /// <summary>
    /// Read by position in GetIcon: 0 pickaxe, 1 lantern, 2 backpack; a shorter list yields null
    /// icons.
    /// </summary>
    [SerializeField] private List<Sprite> upgradeIcons = new();
    /// <summary>
    /// Time constant for the exponential fade and scale in Update; zero or less snaps straight to
    /// the target.
    /// </summary>
    [SerializeField, Min(0f)] private float animationDuration = 0.2f;
    [SerializeField] private GameObject window;
    [SerializeField] private RectTransform layout;
    [SerializeField] private CanvasGroup windowGroup;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button startButton;
    [SerializeField] private InputPromptText startPrompt;
    [SerializeField] private TMP_Text balance;
    private Equipment shop;
    private PlayerInputController inputController;
    private PlayerMiner miner;
    private PlayerLantern lantern;
    /// <summary>
    /// Restored in FinishClose, so closing the window leaves input blocked if it was already
    /// blocked before Open.
    /// </summary>
    private bool inputWasBlocked;
    /// <summary>
    /// True from Close until FinishClose; IsOpen reads false during the fade-out, so reopening,
    /// selecting and buying are refused then.
    /// </summary>
    private bool closing;
    /// <summary>
    /// Together with purchaseFrame, keeps one frame's press from buying twice, or from buying on
    /// the same press that opened the window; -1 matches no frame at first.
    /// </summary>
    private int openedFrame;
    private int purchaseFrame = -1;
    private int selectedIndex;
    /// <summary>
    /// Hash from the last Refresh; Update compares it to notice money or level changes made
    /// elsewhere.
    /// </summary>
    private int stateHash;
    private float nextRepeatTime;
    /// <summary>
    /// Fit-to-screen scale computed in Open; the fade animates between 96% of it and all of it.
    /// </summary>
    private float layoutScale = 1f;
    private Vector2Int heldDirection;

    public bool IsOpen
    {
        get { return window != null && window.activeSelf && !closing; }
    }

    public int SelectedIndex
    {
        get { return selectedIndex; }
    }

    /// <summary>
    /// Replaces the serialized references; items must be set before Start runs, because Start binds
    /// row clicks only once.
    /// </summary>
    public void Configure(GameObject targetWindow,
        RectTransform targetLayout,
        CanvasGroup targetWindowGroup,
        Button targetCloseButton,
        Button targetStartButton,
        InputPromptText targetStartPrompt,
        TMP_Text targetBalance,
        List<EquipmentUpgradeItemView> targetItems)
    {
        window = targetWindow;
        layout = targetLayout;
        windowGroup = targetWindowGroup;
        closeButton = targetCloseButton;
        startButton = targetStartButton;
        startPrompt = targetStartPrompt;
        balance = targetBalance;
        items = targetItems;
    }

    private void Start()
    {
        window.SetActive(false);
        closeButton.onClick.AddListener(Close);
        startButton.onClick.AddListener(() => TryUpgradeSelected());
        for (int i = 0; i < items.Count; i++)
        {
            // A fresh copy per iteration is needed because the lambda would otherwise capture the
            // single shared loop variable and every row would select index items.Count.
            int index = i;
            items[i].Bind(() => SelectItem(index));
        }
    }

    /// <summary>
    /// The first guard returns before any state changes; the second returns after shop and
    /// inputController are set but before input is blocked or the window is shown.
    /// </summary>
    public bool Open(Equipment source, GameObject player)
    {
        if (source == null || IsOpen || closing || UIKeyboardNavigation.HasOpenScope ||
            PlayerInputController.I == null || ForgeManager.I == null || !isActiveAndEnabled)
        {
            return false;
        }

        shop = source;
        inputController = PlayerInputController.I;

        if (player == null)
        {
            // Without an explicit player, the player components are looked up on the input
            // controller's object.
            player = inputController.gameObject;
        }

        miner = player.GetComponent<PlayerMiner>();
        lantern = player.GetComponent<PlayerLantern>();
        if (miner == null || lantern == null || Inventory.I == null)
        {
            return false;
        }

        inputWasBlocked = inputController.IsInputBlocked;
        inputController.SetBlockInput(true, true);
        openedFrame = Time.frameCount;
        selectedIndex = 0;
        heldDirection = Vector2Int.zero;
        window.SetActive(true);
        // Starts transparent; Update fades alpha toward 1 and the scale toward layoutScale.
        windowGroup.alpha = 0f;
        windowGroup.blocksRaycasts = true;

        // Example: root 1920x1080 and layout 1000x1200 give min(1, 1.856, 0.86) = 0.86, so the
        // layout starts at about 0.826 and grows to 0.86.
        RectTransform rootParent = (RectTransform)
            layout.GetComponentInParent<Canvas>().rootCanvas.transform;
        layoutScale = Mathf.Min(1f,
            (rootParent.rect.width - 64f) / layout.rect.width,
            (rootParent.rect.height - 48f) / layout.rect.height);
        // Floor keeps the scale positive if the canvas is smaller than the margins.
        layoutScale = Mathf.Max(0.1f, layoutScale);
        layout.localScale = Vector3.one * layoutScale * 0.96f;

        Refresh();
        // Registers a navigation scope with Close passed as a callback; TryUpgradeSelected and
        // Update's input handling act only while this scope is on top.
        UIKeyboardNavigation.Open(this, window, Close, null, true);
        return true;
    }

    /// <summary>
    /// Out-of-range indices are ignored; the select sound plays only on a real change, but the rows
    /// are redrawn either way.
    /// </summary>
    public void SelectItem(int index)
    {
        if (!IsOpen || index < 0 || index >= items.Count)
        {
            return;
        }

        if (selectedIndex != index)
        {
            selectedIndex = index;
            SoundManager.I?.PlaySound(SoundID.UISelect);
        }

        Refresh();
    }

    /// <summary>
    /// Money is taken before the upgrade call and given back if that call returns false, so a
    /// failed upgrade leaves the balance unchanged.
    /// </summary>
    public bool TryUpgradeSelected()
    {
        if (!IsOpen || Time.frameCount == openedFrame ||
            Time.frameCount == purchaseFrame || items.Count == 0 ||
            !UIKeyboardNavigation.IsTopScope(this))
        {
            return false;
        }

        // Price at the current level, read before the upgrade so the amount refunded matches the
        // amount taken.
        EquipmentShopKind kind = items[selectedIndex].Kind;
        int price = GetUpgradePrice(kind);
        if (!CanUpgrade(kind))
        {
            return false;
        }

        // Marked before the attempt, so even a failed attempt blocks a second one in the same
        // frame (button click plus confirm key).
        purchaseFrame = Time.frameCount;
        ForgeManager.I.Money -= price;

        bool success;
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe:
                success = miner.UpgradePickaxe();
                break;
            case EquipmentShopKind.Lantern:
                success = lantern.UpgradeLantern();
                break;
            case EquipmentShopKind.Backpack:
                success = Inventory.I.UpgradeInventory();
                break;
            default:
                success = false;
                break;
        }

        if (!success)
        {
            ForgeManager.I.Money += price;
            Refresh();
            return false;
        }

        SoundManager.I?.PlaySound(SoundID.Buy);
        Refresh();
        return true;
    }

    private void Refresh()
    {
        // Without ForgeManager the balance reads 0, so no row is shown as affordable.
        int money = ForgeManager.I != null ? ForgeManager.I.Money : 0;
        balance.text = money.ToString();

        for (int i = 0; i < items.Count; i++)
        {
            EquipmentUpgradeItemView item = items[i];
            EquipmentShopKind kind = item.Kind;
            int currentLevel = GetLevel(kind);
            int maxLevel = GetMaxLevel(kind);
            bool supported = IsSupported(kind);
            bool complete = currentLevel >= maxLevel;
            // Clamped so a maxed row shows its top level: a backpack at level 8 of 8 gives
            // nextLevel 8 and complete.
            int nextLevel = Mathf.Min(currentLevel + 1, maxLevel);
            int price = GetUpgradePrice(kind);
            // A lantern the player doesn't own gets dashes and placeholder text instead of level
            // and stat values.
            bool unavailableLantern = kind == EquipmentShopKind.Lantern && !supported;
            item.Refresh(GetIcon(kind),
                GetTitle(kind),
                unavailableLantern ? "—" : $"УР {currentLevel}",
                unavailableLantern ? "ФОНАРЬ НЕ ПОЛУЧЕН" : GetStat(kind, currentLevel),
                unavailableLantern ? "—" : complete ? "МАКС." : $"УР {nextLevel}",
                unavailableLantern ? "НЕДОСТУПНО" : complete ? "УЛУЧШЕНО ПОЛНОСТЬЮ" : GetStat(kind, nextLevel),
                unavailableLantern || complete ? "—" : price.ToString(),
                i == selectedIndex,
                supported && !complete && money >= price);
        }

        // With no rows there is nothing to buy, so the button is disabled and the prompt is fixed.
        if (items.Count == 0)
        {
            startButton.interactable = false;
            startPrompt.SetText("НЕДОСТУПНО");
            return;
        }

        // selectedIndex stays in range because Open resets it to 0 and SelectItem rejects
        // out-of-range values.
        EquipmentShopKind selected = items[selectedIndex].Kind;
        bool isMaxed = GetLevel(selected) >= GetMaxLevel(selected);
        bool affordable = CanUpgrade(selected);
        startButton.interactable = affordable;
        // The maxed text takes precedence over the affordable and unavailable texts.
        startPrompt.SetText(isMaxed ? "МАКСИМУМ" : affordable ? "{input:Confirm}  УЛУЧШИТЬ" : "НЕДОСТУПНО");
        stateHash = GetStateHash();
    }

    /// <summary>
    /// price &gt; 0 also rules out levels that have no entry in GetUpgradePrice.
    /// </summary>
    private bool CanUpgrade(EquipmentShopKind kind)
    {
        int price = GetUpgradePrice(kind);
        return IsSupported(kind) && GetLevel(kind) < GetMaxLevel(kind) &&
               price > 0 && ForgeManager.I != null && ForgeManager.I.Money >= price;
    }

    /// <summary>
    /// Price is keyed by the level being bought: a pickaxe at level 1 buys level 2 for 100; at
    /// level 4 there is no entry and the price is 0.
    /// </summary>
    private int GetUpgradePrice(EquipmentShopKind kind)
    {
        int nextLevel = GetLevel(kind) + 1;
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe:
                return nextLevel switch
                {
                    2 => 100,
                    3 => 350,
                    4 => 1000,
                    _ => 0,
                };
            case EquipmentShopKind.Lantern:
                return nextLevel switch
                {
                    2 => 80,
                    3 => 300,
                    _ => 0,
                };
            case EquipmentShopKind.Backpack:
                return nextLevel switch
                {
                    2 => 50,
                    3 => 120,
                    4 => 250,
                    5 => 450,
                    6 => 750,
                    7 => 1200,
                    8 => 1800,
                    _ => 0,
                };
            default:
                return 0;
        }
    }

    private bool IsSupported(EquipmentShopKind kind)
    {
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe:
                return miner != null;
            case EquipmentShopKind.Lantern:
                return lantern != null && lantern.HasLantern;
            case EquipmentShopKind.Backpack:
                return Inventory.I != null;
            default:
                return false;
        }
    }

    /// <summary>
    /// Backpack level is derived from capacity as capacity - 1 with a floor of 1: capacity 2 gives
    /// level 1 and capacity 9 gives level 8, the maximum.
    /// </summary>
    private int GetLevel(EquipmentShopKind kind)
    {
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe:
                return miner != null ? miner.PickaxeLevel : 0;
            case EquipmentShopKind.Lantern:
                return lantern != null && lantern.HasLantern ? lantern.LanternLevel : 0;
            case EquipmentShopKind.Backpack:
                return Inventory.I != null ? Mathf.Max(1, Inventory.I.Capacity - 1) : 0;
            default:
                return 0;
        }
    }

    private static int GetMaxLevel(EquipmentShopKind kind)
    {
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe: return PlayerMiner.MaxPickaxeLevel;
            case EquipmentShopKind.Lantern: return PlayerLantern.MaxLanternLevel;
            case EquipmentShopKind.Backpack: return 8;
            default: return 0;
        }
    }

    private string GetStat(EquipmentShopKind kind, int level)
    {
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe:
                return $"СИЛА: {PlayerMiner.GetPickaxePowerForLevel(level)}";
            case EquipmentShopKind.Lantern:
                return $"ВРЕМЯ ДЕЙСТВИЯ:\n{PlayerLantern.GetDurationSecondsForLevel(level)} СЕК.";
            case EquipmentShopKind.Backpack:
                // Inverse of the backpack level mapping in GetLevel: level n shows capacity n + 1.
                return $"ВМЕСТИМОСТЬ: {level + 1}";
            default:
                return string.Empty;
        }
    }

    private Sprite GetIcon(EquipmentShopKind kind)
    {
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe:
                return upgradeIcons.Count > 0 ? upgradeIcons[0] : null;
            case EquipmentShopKind.Lantern:
                return upgradeIcons.Count > 1 ? upgradeIcons[1] : null;
            case EquipmentShopKind.Backpack:
                return upgradeIcons.Count > 2 ? upgradeIcons[2] : null;
            default:
                return null;
        }
    }

    public void SetUpgradeIcons(List<Sprite> icons)
    {
        upgradeIcons = icons;
    }

    private static string GetTitle(EquipmentShopKind kind)
    {
        switch (kind)
        {
            case EquipmentShopKind.Pickaxe: return "КИРКА";
            case EquipmentShopKind.Lantern: return "ФОНАРЬ";
            case EquipmentShopKind.Backpack: return "СУМКА";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Polynomial hash (factor 31) of money and the three levels; it is used only to trigger a
    /// Refresh.
    /// </summary>
    private int GetStateHash()
    {
        return (((((ForgeManager.I != null ? ForgeManager.I.Money : 0) * 31) +
            GetLevel(EquipmentShopKind.Pickaxe)) * 31) +
            GetLevel(EquipmentShopKind.Lantern)) * 31 +
            GetLevel(EquipmentShopKind.Backpack);
    }

    private void Update()
    {
        if (window == null || !window.activeSelf)
        {
            return;
        }

        if (shop == null || !shop.isActiveAndEnabled)
        {
            // Execution continues; with closing now set, this same frame enters the fade-out
            // branch below.
            Close();
        }

        // Frame-rate independent smoothing on unscaled time, so it runs while paused; duration 0.2
        // at 60 fps closes 1 - e^-0.5 ≈ 39% of the gap per frame.
        float transition = animationDuration <= 0f
            ? 1f
            : 1f - Mathf.Exp(-Time.unscaledDeltaTime * 6f / animationDuration);
        windowGroup.alpha = Mathf.Lerp(windowGroup.alpha, closing ? 0f : 1f, transition);
        layout.localScale = Vector3.Lerp(layout.localScale,
            Vector3.one * layoutScale * (closing ? 0.96f : 1f), transition);
        if (closing)
        {
            // Lerp only approaches zero, so a small threshold ends the fade.
            if (windowGroup.alpha < 0.005f)
            {
                FinishClose();
            }

            return;
        }

        if (GetStateHash() != stateHash)
        {
            Refresh();
        }

        // Navigation waits a frame after opening, yields to any scope above this one and stops at
        // timeScale 0, while the animation above keeps running.
        if (Time.frameCount <= openedFrame || !UIKeyboardNavigation.IsTopScope(this) ||
            Time.timeScale <= 0f)
        {
            return;
        }

        Vector2Int pressed = InputS.GetPressedNavigationDirection();
        Vector2Int held = InputS.GetHeldNavigationDirection();
        // Up (positive y) moves toward lower indices. A press repeats after 0.35 s, then every
        // 0.12 s while the same direction is held; changing the held direction restarts the 0.35 s
        // delay.
        if (pressed.y != 0)
        {
            MoveSelection(-pressed.y);
            nextRepeatTime = Time.unscaledTime + 0.35f;
        }
        else if (held.y != 0 && held == heldDirection && Time.unscaledTime >= nextRepeatTime)
        {
            MoveSelection(-held.y);
            nextRepeatTime = Time.unscaledTime + 0.12f;
        }
        else if (held != heldDirection)
        {
            nextRepeatTime = Time.unscaledTime + 0.35f;
        }

        heldDirection = held;
        if (InputS.ConsumeConfirmPressed())
        {
            // The primary action press of this frame is consumed along with confirm.
            InputS.ConsumePrimaryActionPressed();
            TryUpgradeSelected();
        }
    }

    /// <summary>
    /// Clamps at both ends with no wrap-around.
    /// </summary>
    private void MoveSelection(int direction)
    {
        if (items.Count == 0)
        {
            return;
        }

        SelectItem(Mathf.Clamp(selectedIndex + direction, 0, items.Count - 1));
    }

    /// <summary>
    /// Only begins the fade; disabling interaction stops clicks during it, and FinishClose does the
    /// teardown.
    /// </summary>
    public void Close()
    {
        if (!IsOpen)
        {
            return;
        }

        closing = true;
        windowGroup.interactable = false;
    }

    /// <summary>
    /// Closes only when the given equipment is the one that opened the window.
    /// </summary>
    public void Close(Equipment source)
    {
        if (shop == source)
        {
            Close();
        }
    }

    /// <summary>
    /// Restores the input-block state recorded in Open and clears closing before hiding, so Open
    /// can succeed again afterwards.
    /// </summary>
    private void FinishClose()
    {
        UIKeyboardNavigation.Close(this);
        inputController?.SetBlockInput(inputWasBlocked, true);
        inputController = null;
        miner = null;
        lantern = null;
        shop = null;
        closing = false;
        window.SetActive(false);
        windowGroup.interactable = true;
    }

    /// <summary>
    /// Update no longer runs once the component is disabled, so an open or fading window is torn
    /// down at once.
    /// </summary>
    private void OnDisable()
    {
        if (window != null && window.activeSelf)
        {
            FinishClose();
        }
    }
}
