/*
 * Shows a shop window that lists the buildings from the building menu's mine list as item cards,
 * lets the player pick one with the mouse or navigation keys, and buys it through the building
 * menu. Open checks the needed singletons, blocks player input while remembering the earlier block
 * state, fits the layout to the root canvas, builds the cards and fills the detail panel. Each
 * frame Update animates fade and scale, redraws when a hash of money, stored amounts and
 * purchasability changes, and handles key repeat and confirm. Close only starts a fade-out, and
 * FinishClose later restores input and destroys the cards. A second component fills an upgrade
 * card from strings it is given.
 */
using System;
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static InputS;

[DisallowMultipleComponent]
[DefaultExecutionOrder(-1700)]
public sealed class EquipmentShopUI : Singleton<EquipmentShopUI>
{
    /// <summary>
    /// Up and down move the selection by this many indexes, so it has to match the number of
    /// columns the grid under itemsRoot lays out.
    /// </summary>
    const int GridColumns = 4;
    /// <summary>
    /// Placeholder cards pad the grid to at least this many slots: with 5 buildings, 7 placeholders
    /// are added, and with 12 or more, none are.
    /// </summary>
    const int MinimumSlotCount = 12;

    [SerializeField] GameObject window;
    [SerializeField] RectTransform layout;
    [SerializeField] CanvasGroup windowGroup;
    [SerializeField] CanvasGroup detailsGroup;
    [SerializeField, Min(0f)] float animationDuration = 0.2f;
    [SerializeField] Button closeButton;
    [SerializeField] Button buyButton;
    [SerializeField] InputPromptText buyPrompt;
    [SerializeField] TMP_Text balance;
    [SerializeField] TMP_Text catalogCount;
    [SerializeField] Transform itemsRoot;
    [SerializeField] EquipmentShopItemView itemTemplate;
    [SerializeField] ScrollRect itemsScroll;
    [SerializeField] Image detailIcon;
    [SerializeField] TMP_Text detailCategory;
    [SerializeField] TMP_Text detailTitle;
    [SerializeField] TMP_Text detailDescription;
    [SerializeField] TMP_Text statLabel;
    [SerializeField] TMP_Text currentValue;
    [SerializeField] TMP_Text purchasedValue;
    [SerializeField] TMP_Text detailStatus;
    [SerializeField] TMP_Text price;
    [SerializeField] TMP_Text message;

    /// <summary>
    /// views[i] always shows catalog[i]; placeholders sit in their own list so they never shift
    /// these indexes.
    /// </summary>
    readonly List<EquipmentShopItemView> views = new List<EquipmentShopItemView>();
    readonly List<GameObject> placeholderSlots = new List<GameObject>();
    readonly List<Building> catalog = new List<Building>();
    Equipment shop;
    BuildingMenu buildingMenu;
    BuildingPlayer buildingPlayer;
    PlayerInputController inputController;
    /// <summary>
    /// Restored by FinishClose, so a controller that was already blocked before opening stays
    /// blocked after closing.
    /// </summary>
    bool inputWasBlocked;
    /// <summary>
    /// True during the fade-out; IsOpen is false then, so Open, selection and purchases are refused
    /// until FinishClose clears it.
    /// </summary>
    bool closing;
    /// <summary>
    /// Frame guards: nothing is bought on the frame the window opened, and at most one purchase is
    /// attempted per frame.
    /// </summary>
    int openedFrame;
    int purchaseFrame = -1;
    int selectedIndex;
    /// <summary>
    /// Value of GetStateHash at the last Refresh; Update compares against it to redraw only when
    /// something changed.
    /// </summary>
    int stateHash;
    float messageUntil;
    float layoutScale = 1f;
    float nextRepeatTime;
    Vector2Int heldDirection;

    public bool IsOpen => window != null && window.activeSelf && !closing;
    public int SelectedIndex => selectedIndex;
    public IReadOnlyList<Building> Buildings => catalog;

    /// <summary>
    /// The template stays hidden so that only its clones show, and the buttons are wired once for
    /// the lifetime of the component.
    /// </summary>
    void Start()
    {
        itemTemplate.gameObject.SetActive(false);
        window.SetActive(false);
        closeButton.onClick.AddListener(Close);
        buyButton.onClick.AddListener(() => TryPurchaseSelected());
    }

    public bool Open(Equipment source, GameObject player)
    {
        if (source == null || IsOpen || closing || UIKeyboardNavigation.HasOpenScope ||
            Singleton<PlayerInputController>.I == null || Singleton<ForgeManager>.I == null || !isActiveAndEnabled)
            return false;

        shop = source;
        inputController = Singleton<PlayerInputController>.I;
        if (player == null)
            player = inputController.gameObject;
        buildingMenu = Singleton<BuildingMenu>.I;
        buildingPlayer = Singleton<BuildingPlayer>.I;
        if (buildingMenu == null || buildingPlayer == null)
            return false;

        inputWasBlocked = inputController.IsInputBlocked;
        inputController.SetBlockInput(true, true);
        openedFrame = Time.frameCount;
        selectedIndex = 0;
        heldDirection = Vector2Int.zero;
        message.text = "";
        messageUntil = 0f;
        window.SetActive(true);
        windowGroup.alpha = 0f;
        windowGroup.blocksRaycasts = true;

        // Scale is capped at 1 and keeps 64 by 48 units of margin: a 1920x1080 canvas and a
        // 2000x900 layout give min(1, 0.928, 1.147) = 0.928. It starts at 96% so Update can grow
        // it to full size.
        RectTransform canvasRect = layout.GetComponentInParent<Canvas>().rootCanvas.transform as RectTransform;
        layoutScale = Mathf.Min(1f, (canvasRect.rect.width - 64f) / layout.rect.width, (canvasRect.rect.height - 48f) / layout.rect.height);
        layoutScale = Mathf.Max(0.1f, layoutScale);
        layout.localScale = Vector3.one * layoutScale * 0.96f;

        // The catalog must exist before Refresh, which indexes catalog and views.
        BuildCatalog();
        Refresh();
        // Later, purchases and key handling run only while this component is the top navigation
        // scope.
        UIKeyboardNavigation.Open(this, window, Close, null, true);
        return true;
    }

    void BuildCatalog()
    {
        ClearCatalog();
        foreach (Building building in buildingMenu.MineBuildings)
        {
            // Null entries are skipped without using up an index, so card indexes stay dense.
            if (building == null)
                continue;
            // A fresh local per loop pass, so each card's click selects its own index rather than
            // the final count.
            int index = catalog.Count;
            catalog.Add(building);
            var view = Instantiate(itemTemplate, itemsRoot);
            view.name = building.Name;
            view.gameObject.SetActive(true);
            view.Bind(building, () => SelectItem(index));
            views.Add(view);
        }
        for (int i = catalog.Count; i < MinimumSlotCount; i++)
        {
            var view = Instantiate(itemTemplate, itemsRoot);
            view.name = $"Empty Slot {i + 1}";
            view.gameObject.SetActive(true);
            view.PreparePlaceholder();
            placeholderSlots.Add(view.gameObject);
        }
        catalogCount.text = $"СНАРЯЖЕНИЕ  ·  {catalog.Count}";
        // A new catalog always starts scrolled to the top.
        itemsScroll.verticalNormalizedPosition = 1f;
    }

    public void SelectItem(int index)
    {
        if (!IsOpen || index < 0 || index >= catalog.Count) return;
        if (selectedIndex != index)
        {
            selectedIndex = index;
            // The detail panel dims here and Update lerps it back to full, which gives a short
            // fade-in on each new selection.
            detailsGroup.alpha = 0.35f;
            message.text = "";
            messageUntil = 0f;
            Singleton<SoundManager>.I?.PlaySound(SoundID.UISelect);
        }
        Refresh();
        // Card positions must be laid out before they are read for the scroll below.
        Canvas.ForceUpdateCanvases();
        RectTransform card = (RectTransform)views[index].transform;
        RectTransform content = itemsScroll.content;
        RectTransform viewport = itemsScroll.viewport;
        // Distances are measured downward from the top of the content. A card of height 100 with
        // pivot y 0.5 at y -250 spans 200 to 300; with a 240-high viewport at 0, the bottom 300
        // exceeds 240, so the view moves to 60, clamped to the scrollable range.
        float cardTop = -card.anchoredPosition.y - card.rect.height * (1f - card.pivot.y);
        float cardBottom = cardTop + card.rect.height;
        float viewTop = content.anchoredPosition.y;
        float viewHeight = viewport.rect.height;
        if (cardTop < viewTop) viewTop = cardTop;
        else if (cardBottom > viewTop + viewHeight) viewTop = cardBottom - viewHeight;
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Clamp(viewTop, 0f, Mathf.Max(0f, content.rect.height - viewHeight)));
    }

    public bool TryPurchaseSelected()
    {
        // The open-frame check keeps the key press that opened the shop from also buying.
        if (!IsOpen || Time.frameCount == openedFrame || Time.frameCount == purchaseFrame || catalog.Count == 0 ||
            Singleton<ForgeManager>.I == null || !UIKeyboardNavigation.IsTopScope(this))
            return false;
        Building building = catalog[selectedIndex];
        // When the building can't be bought, the panel is only redrawn and no message is shown.
        if (!buildingMenu.CanPurchaseForMine(building))
        {
            Refresh();
            return false;
        }
        // Set before the attempt, so a failed purchase also blocks a retry in the same frame.
        purchaseFrame = Time.frameCount;
        if (!buildingMenu.TryPurchaseForMine(building))
        {
            ShowMessage("Покупка недоступна", false);
            Refresh();
            return false;
        }
        Singleton<SoundManager>.I?.PlaySound(SoundID.Buy);
        ShowMessage("Куплено и добавлено в снаряжение", true);
        Refresh();
        return true;
    }

    void ShowMessage(string text, bool success)
    {
        message.text = text;
        message.color = success ? new Color(0.61f, 0.82f, 0.52f) : new Color(0.89f, 0.48f, 0.36f);
        // Unscaled time lets the message expire even while the game is paused.
        messageUntil = Time.unscaledTime + 3f;
    }

    void Refresh()
    {
        int money = Singleton<ForgeManager>.I != null ? Singleton<ForgeManager>.I.Money : 0;
        balance.text = money.ToString();
        for (int i = 0; i < catalog.Count; i++)
        {
            Building building = catalog[i];
            views[i].Refresh(building, i == selectedIndex, buildingPlayer.GetAmount(building), buildingMenu.CanPurchaseForMine(building));
        }
        // Stored here so that the next Update does not redraw for a change this call has already
        // shown.
        stateHash = GetStateHash();

        // With no buildings the detail panel shows an empty-catalog text and hides both the stat
        // row and the buy button.
        if (catalog.Count == 0)
        {
            detailIcon.enabled = false;
            detailCategory.text = "КАТАЛОГ ПУСТ";
            detailTitle.text = "Нет снаряжения";
            detailDescription.text = "Товары появятся здесь, когда будут доступны.";
            statLabel.text = currentValue.text = purchasedValue.text = detailStatus.text = price.text = "";
            statLabel.transform.parent.gameObject.SetActive(false);
            detailStatus.gameObject.SetActive(false);
            buyButton.interactable = false;
            buyButton.gameObject.SetActive(false);
            return;
        }

        // selectedIndex is in range here because Open resets it to 0 and SelectItem and
        // MoveSelection only accept indexes inside the catalog.
        Building selected = catalog[selectedIndex];
        int stored = buildingPlayer.GetAmount(selected);
        bool canPurchase = buildingMenu.CanPurchaseForMine(selected);
        detailIcon.sprite = selected.Icon;
        detailIcon.enabled = selected.Icon != null;
        detailCategory.text = "ПОСТРОЙКА  /  ШАХТА";
        detailTitle.text = selected.Name.ToUpperInvariant();
        detailDescription.text = "После покупки предмет добавится в строительный инвентарь шахты.";
        statLabel.transform.parent.gameObject.SetActive(false);
        detailStatus.gameObject.SetActive(true);
        detailStatus.text = $"В ИНВЕНТАРЕ: {stored}";
        detailStatus.color = new Color(0.91f, 0.69f, 0.35f);
        price.text = selected.MoneyCost.ToString();
        price.color = canPurchase ? new Color(0.2f, 0.85f, 0.28f) : new Color(0.89f, 0.48f, 0.36f);
        buyButton.gameObject.SetActive(true);
        buyButton.interactable = canPurchase;
        buyPrompt.SetText(canPurchase ? "{input:Confirm}  КУПИТЬ" : "НЕДОСТУПНО");
    }

    /// <summary>
    /// Seeds with money, then folds each building as hash*31 + amount*2 + purchasable bit: money
    /// 100 and one building with 3 stored and buyable gives 3100 + 6 + 1 = 3107. Only equality is
    /// checked.
    /// </summary>
    int GetStateHash()
    {
        int hash = Singleton<ForgeManager>.I != null ? Singleton<ForgeManager>.I.Money : 0;
        foreach (Building building in catalog)
            hash = hash * 31 + buildingPlayer.GetAmount(building) * 2 + (buildingMenu.CanPurchaseForMine(building) ? 1 : 0);
        return hash;
    }

    void Update()
    {
        if (window == null || !window.activeSelf) return;
        // Close only starts the fade, so the animation below still runs this frame.
        if (shop == null || !shop.isActiveAndEnabled) Close();

        // Frame-rate independent smoothing: with 0.2 s duration at 60 fps, exp(-0.5) ≈ 0.61, so
        // each frame covers about 39% of the remaining distance.
        float smoothness = animationDuration <= 0f ? 1f : 1f - Mathf.Exp(-Time.unscaledDeltaTime * 6f / animationDuration);
        windowGroup.alpha = Mathf.Lerp(windowGroup.alpha, closing ? 0f : 1f, smoothness);
        layout.localScale = Vector3.Lerp(layout.localScale, Vector3.one * layoutScale * (closing ? 0.96f : 1f), smoothness);
        detailsGroup.alpha = Mathf.Lerp(detailsGroup.alpha, 1f, smoothness);
        if (closing)
        {
            // Cleanup waits until the window has almost fully faded.
            if (windowGroup.alpha < 0.005f) FinishClose();
            return;
        }
        if (GetStateHash() != stateHash) Refresh();
        if (messageUntil > 0f && Time.unscaledTime >= messageUntil)
        {
            message.text = "";
            messageUntil = 0f;
        }
        // Input is ignored on the open frame, while another navigation scope is on top, or while
        // time scale is zero.
        if (Time.frameCount <= openedFrame || !UIKeyboardNavigation.IsTopScope(this) || Time.timeScale <= 0f) return;

        Vector2Int pressed = GetPressedNavigationDirection();
        Vector2Int held = GetHeldNavigationDirection();
        // A new press moves at once and then waits 0.35 s; holding the same direction repeats
        // every 0.12 s; changing direction restarts the 0.35 s delay.
        if (pressed != Vector2Int.zero)
        {
            MoveSelection(pressed);
            nextRepeatTime = Time.unscaledTime + 0.35f;
        }
        else if (held != Vector2Int.zero && held == heldDirection && Time.unscaledTime >= nextRepeatTime)
        {
            MoveSelection(held);
            nextRepeatTime = Time.unscaledTime + 0.12f;
        }
        else if (held != heldDirection)
        {
            nextRepeatTime = Time.unscaledTime + 0.35f;
        }
        heldDirection = held;
        if (ConsumeConfirmPressed())
        {
            ConsumePrimaryActionPressed();
            TryPurchaseSelected();
        }
    }

    void MoveSelection(Vector2Int direction)
    {
        if (catalog.Count == 0) return;
        // A horizontal input wins over a vertical one: x gives ±1, up gives -4 and down +4.
        // Clamping keeps the selection in range, so down from index 10 of 12 lands on 11.
        int offset = direction.x != 0 ? direction.x : -direction.y * GridColumns;
        int next = Mathf.Clamp(selectedIndex + offset, 0, catalog.Count - 1);
        if (next != selectedIndex) SelectItem(next);
    }

    /// <summary>
    /// Only flags the close; Update fades the window and FinishClose does the cleanup.
    /// </summary>
    public void Close()
    {
        if (!IsOpen) return;
        closing = true;
        windowGroup.interactable = false;
    }

    /// <summary>
    /// Lets a shop close the window only when it is the one that opened it.
    /// </summary>
    public void Close(Equipment source)
    {
        if (shop == source)
            Close();
    }

    /// <summary>
    /// Navigation scope and input block are released before the references are dropped, since those
    /// calls need the controller.
    /// </summary>
    void FinishClose()
    {
        UIKeyboardNavigation.Close(this);
        inputController?.SetBlockInput(inputWasBlocked, true);
        inputController = null;
        buildingMenu = null;
        buildingPlayer = null;
        shop = null;
        closing = false;
        window.SetActive(false);
        windowGroup.interactable = true;
        ClearCatalog();
    }

    void ClearCatalog()
    {
        foreach (EquipmentShopItemView view in views)
        {
            // Deactivated first because Destroy only takes effect at the end of the frame, and the
            // layout should stop counting the card at once.
            view.gameObject.SetActive(false);
            Destroy(view.gameObject);
        }
        views.Clear();
        foreach (GameObject slot in placeholderSlots)
        {
            slot.SetActive(false);
            Destroy(slot);
        }
        placeholderSlots.Clear();
        catalog.Clear();
    }

    void OnDisable()
    {
        // Disabling the component skips the fade and cleans up straight away.
        if (window != null && window.activeSelf) FinishClose();
    }
}

/// <summary>
/// Card for an upgrade entry that shows the values it is handed, swaps the background sprite when
/// selected and colours the price by affordability.
/// </summary>
public sealed class EquipmentUpgradeItemView : MonoBehaviour
{
    [SerializeField] EquipmentShopKind kind;
    [SerializeField] Button button;
    [SerializeField] Image background;
    [SerializeField] Image icon;
    [SerializeField] TMP_Text title;
    [SerializeField] TMP_Text currentLevel;
    [SerializeField] TMP_Text currentStat;
    [SerializeField] TMP_Text nextLevel;
    [SerializeField] TMP_Text nextStat;
    [SerializeField] TMP_Text price;
    [SerializeField] Sprite normalSprite;
    [SerializeField] Sprite selectedSprite;

    public EquipmentShopKind Kind => kind;

    /// <summary>
    /// Lets code set the references that are otherwise assigned as serialized fields.
    /// </summary>
    public void Configure(EquipmentShopKind itemKind, Button itemButton, Image itemBackground, Image itemIcon, TMP_Text itemTitle, TMP_Text itemCurrentLevel, TMP_Text itemCurrentStat, TMP_Text itemNextLevel, TMP_Text itemNextStat, TMP_Text itemPrice, Sprite itemNormalSprite, Sprite itemSelectedSprite)
    {
        kind = itemKind;
        button = itemButton;
        background = itemBackground;
        icon = itemIcon;
        title = itemTitle;
        currentLevel = itemCurrentLevel;
        currentStat = itemCurrentStat;
        nextLevel = itemNextLevel;
        nextStat = itemNextStat;
        price = itemPrice;
        normalSprite = itemNormalSprite;
        selectedSprite = itemSelectedSprite;
    }

    public void Bind(Action select)
    {
        // Clearing old listeners first means binding again replaces the callback instead of
        // stacking several.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => select());
    }

    public void Refresh(Sprite itemIcon, string itemTitle, string itemCurrentLevel, string itemCurrentStat, string itemNextLevel, string itemNextStat, string itemPrice, bool selected, bool canAfford)
    {
        background.sprite = selected ? selectedSprite : normalSprite;
        background.color = Color.white;
        icon.sprite = itemIcon;
        icon.enabled = itemIcon != null;
        title.text = itemTitle;
        currentLevel.text = itemCurrentLevel;
        currentStat.text = itemCurrentStat;
        nextLevel.text = itemNextLevel;
        nextStat.text = itemNextStat;
        price.text = itemPrice;
        // The same green and red as the shop's price text, keyed on whether the item is
        // affordable.
        price.color = canAfford ? new Color(0.2f, 0.85f, 0.28f) : new Color(0.89f, 0.48f, 0.36f);
    }
}
