/*
 * Shows the storage window: stored items are grouped per item, filtered by category tabs, laid out
 * in a four-column slot grid, and the selected item is shown in a details panel. Open captures
 * player input, builds the tabs, fills the grid and registers keyboard navigation. Close only
 * starts a fade, and FinishClose later hides the window and gives the input back. LateUpdate
 * drives the window, tab-scroll, grid and details animations with unscaled time, then reads tab
 * and grid navigation input. Storage change events call Refresh, which rebuilds the entries and
 * slots and keeps the previously selected item selected.
 */
using Core.Infrastructure.Foundation;
using Core.Foundation;
using GamePlay;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class StorageUI : Singleton<StorageUI> {
    [SerializeField] private GameObject window;
    [SerializeField, Min(0f)] private float windowOpenDuration = 0.25f;
    [SerializeField, Min(0f)] private float windowCloseDuration = 0.18f;
    /// <summary>
    /// Scale factor of the panel while hidden; at 0.96 the panel grows from 96% to full size on
    /// open and shrinks back on close.
    /// </summary>
    [SerializeField, Range(0.8f, 1f)] private float windowHiddenScale = 0.96f;
    [SerializeField] private Button closeButton;
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private Button previousTabButton;
    [SerializeField] private Button nextTabButton;
    [SerializeField] private Transform tabsRoot;
    [SerializeField] private Button tabTemplate;
    [SerializeField] private ScrollRect tabsScroll;
    [SerializeField, Min(0f)] private float tabScrollDuration = 0.25f;
    /// <summary>
    /// A tab with all set shows every category; any other tab shows only items of its type.
    /// Equipment is skipped by Refresh on every tab.
    /// </summary>
    [SerializeField] private List<StorageTab> tabs = new List<StorageTab> {
        new StorageTab { title = "ВСЕ", all = true },
        new StorageTab { title = "РУДА", type = ItemType.Materials },
        new StorageTab { title = "ДЕТАЛИ", type = ItemType.Parts },
        new StorageTab { title = "ГОТОВЫЕ ИЗДЕЛИЯ", type = ItemType.FinishedProducts }
    };
    [SerializeField] private Sprite tabNormal;
    [SerializeField] private Sprite tabSelected;
    [SerializeField] private Transform itemsRoot;
    [SerializeField] private UIScope itemTemplate;
    [SerializeField] private ScrollRect itemsScroll;
    [SerializeField, Min(0f)] private float contentTransitionDuration = 0.2f;
    [SerializeField, Min(0f)] private float contentTransitionDistance = 24f;
    [SerializeField] private Sprite itemNormal;
    [SerializeField] private Sprite itemSelected;
    [SerializeField] private Image detailIcon;
    [SerializeField] private TMP_Text detailTitle;
    [SerializeField] private TMP_Text detailStats;
    [SerializeField] private TMP_Text detailDescription;
    [SerializeField, Min(0f)] private float detailsTransitionDuration = 0.16f;
    /// <summary>
    /// One aggregated row per distinct item, filtered by the displayed tab; entry i is always shown
    /// in slot i.
    /// </summary>
    private readonly List<Entry> entries = new List<Entry>();
    /// <summary>
    /// Slot pool that only grows: slots are never destroyed, and the ones not needed are
    /// deactivated.
    /// </summary>
    private readonly List<UIScope> slots = new List<UIScope>();
    private readonly List<Button> tabViews = new List<Button>();
    private Shelfs activeShelfs;
    private int tabIndex;
    /// <summary>
    /// -1 means no item is selected.
    /// </summary>
    private int itemIndex = -1;
    /// <summary>
    /// Input-block state saved when input was captured, so closing restores it instead of forcing
    /// it off.
    /// </summary>
    private bool inputWasBlocked;
    /// <summary>
    /// Guards the capture so that reopening an already open window does not overwrite the saved
    /// state.
    /// </summary>
    private bool inputCaptured;
    private Vector2 tabScrollStart;
    private Vector2 tabScrollTarget;
    private float tabScrollElapsed;
    private bool tabScrollAnimating;
    /// <summary>
    /// Tab whose items are actually listed; during an animated switch it keeps the old tab until
    /// the grid has faded out.
    /// </summary>
    private int displayedTabIndex;
    private RectTransform gridRect;
    /// <summary>
    /// Rest position of the grid; content animations offset horizontally from it.
    /// </summary>
    private Vector2 gridPosition;
    private CanvasGroup gridGroup;
    private CanvasGroup detailsGroup;
    private bool contentAnimating;
    private bool contentEntering;
    private float contentElapsed;
    private float contentStartAlpha;
    private float contentDetailsStartAlpha;
    private float contentStartOffset;
    /// <summary>
    /// +1 when moving to a later tab, -1 when moving to an earlier one; sets which way the grid
    /// slides.
    /// </summary>
    private int contentDirection;
    private CanvasGroup windowGroup;
    private CanvasGroup panelGroup;
    private Image backdrop;
    /// <summary>
    /// Backdrop colour from the scene; its alpha is the target for a fully open window.
    /// </summary>
    private Color backdropColor;
    private float backdropStartAlpha;
    private Transform panelTransform;
    private Vector3 panelScale;
    private bool windowAnimating;
    private bool windowClosing;
    /// <summary>
    /// Frame of the last Open, so the key press that opened the window cannot close it in the same
    /// frame.
    /// </summary>
    private int openedFrame = -1;
    private float windowElapsed;
    private float windowStartAlpha;
    private Vector3 windowStartScale;
    private bool detailsAnimating;
    private bool detailsEntering;
    private float detailsElapsed;
    private float detailsStartAlpha;
    public bool IsOpen => window != null && window.activeSelf;
    private void Start() {
        // The panel that is scaled and faded is taken as the parent of the items scroll view, and
        // the details group as the parent of the detail title.
        gridRect = (RectTransform)itemsScroll.transform;
        gridPosition = gridRect.anchoredPosition;
        panelTransform = gridRect.parent;
        panelScale = panelTransform.localScale;
        windowGroup = window.GetComponent<CanvasGroup>();
        if (windowGroup == null) windowGroup = window.AddComponent<CanvasGroup>();
        windowGroup.alpha = 1f;
        panelGroup = panelTransform.GetComponent<CanvasGroup>();
        if (panelGroup == null) panelGroup = panelTransform.gameObject.AddComponent<CanvasGroup>();
        backdrop = window.GetComponent<Image>();
        backdropColor = backdrop.color;
        gridGroup = itemsScroll.GetComponent<CanvasGroup>();
        if (gridGroup == null) gridGroup = itemsScroll.gameObject.AddComponent<CanvasGroup>();
        detailsGroup = detailTitle.transform.parent.GetComponent<CanvasGroup>();
        if (detailsGroup == null) detailsGroup = detailTitle.transform.parent.gameObject.AddComponent<CanvasGroup>();
        // Starts hidden, so IsOpen is false until Open is called.
        window.SetActive(false);
        itemTemplate.gameObject.SetActive(false);
        tabTemplate.gameObject.SetActive(false);
        closeButton.onClick.AddListener(Close);
        previousTabButton.onClick.AddListener(() => SelectTab(tabIndex - 1));
        nextTabButton.onClick.AddListener(() => SelectTab(tabIndex + 1));
        // Events are only subscribed if the instances exist at Start; OnDestroy removes them.
        if (Storage.I != null) Storage.I.Changed += Refresh;
        if (ForgeManager.I != null) ForgeManager.I.MoneyChanged += RefreshMoney;
    }
    private void LateUpdate() {
        if (!IsOpen) return;
        // The window transition runs first; if it finishes a close here, IsOpen turns false and
        // the check below stops further work.
        UpdateWindowTransition();
        if (windowClosing || !IsOpen) return;
        if (Time.frameCount != openedFrame && InputS.WasBuildMenuPressed()) { Close(); return; }
        UpdateTabScroll();
        UpdateContentTransition();
        UpdateDetailsTransition();
        if (InputS.WasTabLeftPressed()) SelectTab(tabIndex - 1);
        else if (InputS.WasTabRightPressed()) SelectTab(tabIndex + 1);
        Vector2Int direction = InputS.GetPressedNavigationDirection();
        // The grid has four columns: x moves one slot, and a positive y moves up one row (back by
        // 4). From index 5, up gives 1 and down gives 9; targets outside the entry range are
        // ignored with no wrapping, and from -1 right gives 0.
        int next = itemIndex + direction.x - direction.y * 4;
        if (!contentAnimating && direction != Vector2Int.zero && next >= 0 && next < entries.Count) SelectItem(next);
    }
    public bool Open() { return Open(null); }
    /// <summary>
    /// Returns false without a Storage instance. Reopening while open does not reset the panel to
    /// hidden, so the transition continues from its current look.
    /// </summary>
    public bool Open(Shelfs shelfs) {
        if (Storage.I == null) return false;
        bool wasOpen = IsOpen;
        // Stops the character and blocks player input once; the earlier blocked state is kept for
        // RestoreInput.
        if (!inputCaptured && PlayerInputController.I != null) {
            inputWasBlocked = PlayerInputController.I.IsInputBlocked;
            inputCaptured = true;
            CharacterActions.I?.Stop();
            PlayerInputController.I.SetBlockInput(true, true);
        }
        activeShelfs = shelfs;
        openedFrame = Time.frameCount;
        windowClosing = false;
        window.SetActive(true);
        if (!wasOpen) {
            panelGroup.alpha = 0f;
            SetBackdropAlpha(0f);
            panelTransform.localScale = panelScale * windowHiddenScale;
        }
        BuildTabs();
        ResetContentTransition();
        tabIndex = 0;
        itemIndex = -1;
        // Non-animated selection is used even though tabIndex is already 0, because only the
        // animated path skips an unchanged index; it fills the grid through RefreshTabContent.
        if (tabs.Count > 0) SelectTab(0, false); else Refresh();
        // Initial focus is the first slot if there are items, else the close button; slots[0]
        // exists because Refresh always creates at least 16 slots.
        UIKeyboardNavigation.Open(this, window, Close, entries.Count > 0 ? slots[0].Button("Button") : closeButton, true);
        BeginWindowTransition(false);
        return true;
    }
    public void Close() { Close(null); }
    public void Close(Shelfs shelfs) {
        // A request that names shelves other than the ones that opened the window is ignored; a
        // null argument always closes.
        if (shelfs != null && activeShelfs != shelfs) return;
        if (!IsOpen || windowClosing) return;
        UIKeyboardNavigation.Close(this);
        tabScrollAnimating = false;
        tabsScroll.StopMovement();
        contentAnimating = false;
        detailsAnimating = false;
        itemsScroll.StopMovement();
        BeginWindowTransition(true);
    }
    /// <summary>
    /// Each transition starts from the current alpha, scale and backdrop, so reversing
    /// mid-animation has no jump. Raycasts stay blocked while closing so clicks do not reach the
    /// scene until FinishClose.
    /// </summary>
    private void BeginWindowTransition(bool closing) {
        windowClosing = closing;
        windowStartAlpha = panelGroup.alpha;
        backdropStartAlpha = backdrop.color.a;
        windowStartScale = panelTransform.localScale;
        windowElapsed = 0f;
        windowAnimating = true;
        windowGroup.interactable = !closing;
        windowGroup.blocksRaycasts = true;
        // With a zero duration the end state is applied at once instead of waiting for the next
        // frame.
        if ((closing ? windowCloseDuration : windowOpenDuration) <= 0f) UpdateWindowTransition();
    }
    private void UpdateWindowTransition() {
        if (!windowAnimating) return;
        windowElapsed += Time.unscaledDeltaTime;
        float duration = windowClosing ? windowCloseDuration : windowOpenDuration;
        float progress = duration > 0f ? Mathf.Clamp01(windowElapsed / duration) : 1f;
        float eased = Mathf.SmoothStep(0f, 1f, progress);
        panelGroup.alpha = Mathf.Lerp(windowStartAlpha, windowClosing ? 0f : 1f, eased);
        // While opening, the backdrop runs 25% faster and is fully shown at 80% of the panel
        // animation (0.8 × 1.25 = 1).
        float backdropEased = windowClosing ? progress : Mathf.Clamp01(progress * 1.25f);
        SetBackdropAlpha(Mathf.Lerp(backdropStartAlpha, windowClosing ? 0f : backdropColor.a, Mathf.SmoothStep(0f, 1f, backdropEased)));
        panelTransform.localScale = Vector3.Lerp(windowStartScale, panelScale * (windowClosing ? windowHiddenScale : 1f), eased);
        if (progress < 1f) return;
        windowAnimating = false;
        if (windowClosing) FinishClose();
    }
    /// <summary>
    /// Final step of a close: resets the grid, hides the window, restores the panel scale and
    /// releases the input captured in Open.
    /// </summary>
    private void FinishClose() {
        ResetContentTransition();
        window.SetActive(false);
        panelTransform.localScale = panelScale;
        windowGroup.blocksRaycasts = false;
        activeShelfs = null;
        RestoreInput();
    }
    private void SetBackdropAlpha(float alpha) {
        Color color = backdropColor;
        color.a = alpha;
        backdrop.color = color;
    }
    /// <summary>
    /// Recreates the tab buttons on every Open. Each old view is deactivated before Destroy,
    /// because Destroy only takes effect at the end of the frame and the layout read in SelectTab
    /// must not include them.
    /// </summary>
    private void BuildTabs() {
        foreach (Button view in tabViews) {
            view.gameObject.SetActive(false);
            Destroy(view.gameObject);
        }
        tabViews.Clear();
        for (int i = 0; i < tabs.Count; i++) {
            // Per-iteration copy so each listener captures its own tab index.
            int index = i;
            Button view = Instantiate(tabTemplate, tabsRoot);
            view.gameObject.SetActive(true);
            view.GetComponentInChildren<TMP_Text>().text = tabs[i].title;
            view.onClick.AddListener(() => SelectTab(index));
            tabViews.Add(view);
        }
    }
    public void SelectTab(int index) { SelectTab(index, true); }
    /// <summary>
    /// With animate false the same tab may be reselected, which Open relies on. The animated path
    /// only starts the fade-out; the content changes at the midpoint in UpdateContentTransition.
    /// </summary>
    private void SelectTab(int index, bool animate) {
        if (!IsOpen || windowClosing || index < 0 || index >= tabs.Count) return;
        if (animate && index == tabIndex) return;
        // Direction is taken before tabIndex is overwritten.
        int direction = index > tabIndex ? 1 : -1;
        tabIndex = index;
        detailsAnimating = false;
        RefreshTabViews();
        if (animate && contentTransitionDuration > 0f) {
            contentDirection = direction;
            contentStartAlpha = gridGroup.alpha;
            contentDetailsStartAlpha = detailsGroup.alpha;
            // Starts from the grid's current offset, so a switch that interrupts another slide
            // continues from where it is.
            contentStartOffset = gridRect.anchoredPosition.x - gridPosition.x;
            contentElapsed = 0f;
            contentEntering = false;
            contentAnimating = true;
            gridGroup.interactable = false;
            gridGroup.blocksRaycasts = false;
            itemsScroll.StopMovement();
        } else {
            ResetContentTransition();
            RefreshTabContent();
        }
        // Forces layout so the newly built tab rects have valid positions before they are
        // measured.
        Canvas.ForceUpdateCanvases();
        RectTransform tabRect = (RectTransform)tabViews[index].transform;
        float maxScroll = Mathf.Max(0f, tabsScroll.content.rect.width - tabsScroll.viewport.rect.width);
        float center = tabRect.anchoredPosition.x + tabRect.rect.center.x;
        tabsScroll.StopMovement();
        tabScrollStart = tabsScroll.content.anchoredPosition;
        // Centres the tab in the viewport within the scroll limits. With content 800, viewport 500
        // and tab centre 600: maxScroll is 300, 600 − 250 = 350 is clamped to 300, giving x =
        // −300.
        tabScrollTarget = new Vector2(-Mathf.Clamp(center - tabsScroll.viewport.rect.width * 0.5f, 0f, maxScroll), 0f);
        tabScrollElapsed = 0f;
        // Moves of under 0.1 units (squared length 0.01) are applied directly instead of animated.
        tabScrollAnimating = animate && tabScrollDuration > 0f && (tabScrollTarget - tabScrollStart).sqrMagnitude > 0.01f;
        if (!tabScrollAnimating) tabsScroll.content.anchoredPosition = tabScrollTarget;
    }
    private void UpdateTabScroll() {
        if (!tabScrollAnimating) return;
        tabScrollElapsed += Time.unscaledDeltaTime;
        float progress = tabScrollDuration > 0f ? Mathf.Clamp01(tabScrollElapsed / tabScrollDuration) : 1f;
        // Stopped every frame so the ScrollRect's inertia does not fight the scripted position.
        tabsScroll.StopMovement();
        tabsScroll.content.anchoredPosition = Vector2.Lerp(tabScrollStart, tabScrollTarget, Mathf.SmoothStep(0f, 1f, progress));
        if (progress >= 1f) tabScrollAnimating = false;
    }
    private void RefreshMoney() {
        moneyText.text = ForgeManager.I != null ? ForgeManager.I.Money.ToString() : "0";
    }
    /// <summary>
    /// Commits the selected tab as the displayed one, clears the selection and scrolls to the top
    /// (normalized 1 is the top).
    /// </summary>
    private void RefreshTabContent() {
        displayedTabIndex = tabIndex;
        itemIndex = -1;
        itemsScroll.StopMovement();
        itemsScroll.verticalNormalizedPosition = 1f;
        Refresh();
    }
    /// <summary>
    /// Two halves of contentTransitionDuration/2 each. Going to a later tab with distance 24: the
    /// grid fades out while sliding to −24, the content is swapped, then it reappears at +24 and
    /// slides back to 0 while fading in. The details panel fades with it.
    /// </summary>
    private void UpdateContentTransition() {
        if (!contentAnimating) return;
        contentElapsed += Time.unscaledDeltaTime;
        float half = contentTransitionDuration * 0.5f;
        float progress = half > 0f ? Mathf.Clamp01(contentElapsed / half) : 1f;
        float eased = Mathf.SmoothStep(0f, 1f, progress);
        float alpha = contentEntering ? eased : Mathf.Lerp(contentStartAlpha, 0f, eased);
        float offset = contentEntering
            ? Mathf.Lerp(contentDirection * contentTransitionDistance, 0f, eased)
            : Mathf.Lerp(contentStartOffset, -contentDirection * contentTransitionDistance, eased);
        gridGroup.alpha = alpha;
        detailsGroup.alpha = contentEntering ? eased : Mathf.Lerp(contentDetailsStartAlpha, 0f, eased);
        gridRect.anchoredPosition = gridPosition + new Vector2(offset, 0f);
        if (progress < 1f) return;
        if (!contentEntering) {
            RefreshTabContent();
            contentEntering = true;
            contentElapsed = 0f;
            gridRect.anchoredPosition = gridPosition + new Vector2(contentDirection * contentTransitionDistance, 0f);
            return;
        }
        ResetContentTransition();
    }
    /// <summary>
    /// Clears both animation flags even before Start has cached the groups; the visual reset runs
    /// only once they exist.
    /// </summary>
    private void ResetContentTransition() {
        contentAnimating = false;
        detailsAnimating = false;
        if (gridGroup == null) return;
        gridGroup.alpha = 1f;
        detailsGroup.alpha = 1f;
        gridGroup.interactable = true;
        gridGroup.blocksRaycasts = true;
        gridRect.anchoredPosition = gridPosition;
    }
    private void RefreshTabViews() {
        previousTabButton.interactable = tabIndex > 0;
        nextTabButton.interactable = tabIndex < tabs.Count - 1;
        for (int i = 0; i < tabViews.Count; i++) tabViews[i].GetComponent<Image>().sprite = i == tabIndex ? tabSelected : tabNormal;
    }
    /// <summary>
    /// Does nothing while closed; Open refreshes again, so storage changes made meanwhile are
    /// picked up. The selected item is kept by reference so it can be found again after the
    /// rebuild.
    /// </summary>
    private void Refresh() {
        if (!IsOpen) return;
        RefreshMoney();
        Item selected = itemIndex >= 0 && itemIndex < entries.Count ? entries[itemIndex].item : null;
        entries.Clear();
        foreach (Storage.Stack stack in Storage.I.Stacks) {
            if (stack.item == null || stack.amount <= 0 || stack.item.Type == ItemType.Equipment) continue;
            // Filters by displayedTabIndex, so a refresh during the fade-out half still lists the
            // old tab.
            if (tabs.Count > 0 && !tabs[displayedTabIndex].all && stack.item.Type != tabs[displayedTabIndex].type) continue;
            // Stacks of the same item are merged: amounts are summed and qualities combined into
            // one entry.
            Entry existing = entries.Find(value => value.item == stack.item);
            if (existing == null) {
                existing = new Entry { item = stack.item };
                entries.Add(existing);
            }
            existing.amount += stack.amount;
            existing.quality = existing.quality.Combine(stack.Quality);
        }
        // At least 16 slots, rounded up to full rows of four: 3 entries give 16, 17 entries give
        // ceil(4.25) × 4 = 20.
        int slotCount = Mathf.Max(16, Mathf.CeilToInt(entries.Count / 4f) * 4);
        while (slots.Count < slotCount) {
            // The slot index is captured, so clicking slot i always selects entry i.
            int index = slots.Count;
            var slot = Instantiate(itemTemplate, itemsRoot);
            slot.Button("Button").onClick.AddListener(() => SelectItem(index));
            slots.Add(slot);
        }
        for (int i = 0; i < slots.Count; i++) {
            var slot = slots[i];
            slot.gameObject.SetActive(i < slotCount);
            bool hasEntry = i < entries.Count;
            var icon = slot.Image("Icon");
            icon.enabled = hasEntry && entries[i].item.Icon != null;
            if (hasEntry) icon.sprite = entries[i].item.Icon;
            slot.Text("Amount").text = hasEntry ? entries[i].amount.ToString() : "";
            slot.Button("Button").interactable = hasEntry;
        }
        RefreshTabViews();
        int restored = selected != null ? entries.FindIndex(value => value.item == selected) : -1;
        // If the previously selected item is still listed, its new index is selected; otherwise
        // the first entry is selected, or -1 when the list is empty. No details animation is used.
        SelectItem(entries.Count > 0 ? Mathf.Max(0, restored) : -1, false);
    }
    public void SelectItem(int index) {
        // Mouse and keyboard selection is ignored while the grid is switching tabs or when the
        // slot is already selected.
        if (!IsOpen || windowClosing || contentAnimating || index == itemIndex) return;
        SelectItem(index, true);
    }
    /// <summary>
    /// Index -1 clears the selection. The highlight changes at once, while the details either fade
    /// out and are redrawn at the midpoint or are redrawn immediately.
    /// </summary>
    private void SelectItem(int index, bool animate) {
        if (index < -1 || index >= entries.Count) return;
        bool changed = index != itemIndex;
        itemIndex = index;
        for (int i = 0; i < slots.Count; i++) slots[i].GetComponent<Image>().sprite = i == index ? itemSelected : itemNormal;
        bool visible = index >= 0;
        if (animate && changed && detailsTransitionDuration > 0f) {
            detailsStartAlpha = detailsGroup.alpha;
            detailsElapsed = 0f;
            detailsEntering = false;
            detailsAnimating = true;
        } else {
            detailsAnimating = false;
            // During a tab switch the details alpha is driven by the content transition, so it is
            // not forced to 1 here.
            if (!contentAnimating) detailsGroup.alpha = 1f;
            RenderDetails(index);
        }
        if (visible) {
            Canvas.ForceUpdateCanvases();
            RectTransform slotRect = (RectTransform)slots[index].transform;
            float maxScroll = Mathf.Max(0f, itemsScroll.content.rect.height - itemsScroll.viewport.rect.height);
            // Slot edges are measured as distances down from the top of the content. Scrolling
            // moves only as far as needed: with viewport 400, scroll 0 and a slot spanning
            // 450–550, scroll becomes 150.
            float top = -slotRect.anchoredPosition.y - slotRect.rect.height * 0.5f;
            float bottom = top + slotRect.rect.height;
            float scroll = itemsScroll.content.anchoredPosition.y;
            if (top < scroll) scroll = top;
            else if (bottom > scroll + itemsScroll.viewport.rect.height) scroll = bottom - itemsScroll.viewport.rect.height;
            itemsScroll.content.anchoredPosition = new Vector2(0f, Mathf.Clamp(scroll, 0f, maxScroll));
        }
        // Keyboard focus follows the selection, or falls back to the close button when nothing is
        // selected.
        UIKeyboardNavigation.Refresh(this, visible ? slots[index].Button("Button") : closeButton);
    }
    /// <summary>
    /// Same two-half fade as the grid; the details are drawn for the current itemIndex at the
    /// midpoint, so quick repeated selections show only the latest item.
    /// </summary>
    private void UpdateDetailsTransition() {
        if (!detailsAnimating) return;
        detailsElapsed += Time.unscaledDeltaTime;
        float half = detailsTransitionDuration * 0.5f;
        float progress = half > 0f ? Mathf.Clamp01(detailsElapsed / half) : 1f;
        float eased = Mathf.SmoothStep(0f, 1f, progress);
        detailsGroup.alpha = detailsEntering ? eased : Mathf.Lerp(detailsStartAlpha, 0f, eased);
        if (progress < 1f) return;
        if (!detailsEntering) {
            RenderDetails(itemIndex);
            detailsEntering = true;
            detailsElapsed = 0f;
            return;
        }
        detailsAnimating = false;
    }
    /// <summary>
    /// An out-of-range index, including -1, clears the panel. Quality shows a dash when no quality
    /// data exists; otherwise the score is turned into a tier name.
    /// </summary>
    private void RenderDetails(int index) {
        bool hasEntry = index >= 0 && index < entries.Count;
        detailIcon.enabled = hasEntry && entries[index].item.Icon != null;
        detailTitle.text = hasEntry ? entries[index].item.Title : "";
        detailStats.text = "";
        detailDescription.text = hasEntry ? entries[index].item.Description : "";
        if (!hasEntry) return;
        Entry entry = entries[index];
        detailIcon.sprite = entry.item.Icon;
        string quality = entry.quality.HasValue ? CraftQualityUtility.GetDisplayName(CraftQualityUtility.FromScore(entry.quality.Score)) : "—";
        detailStats.text = $"<color=#B88A4A>КАЧЕСТВО:</color> {quality}   <color=#B88A4A>КОЛИЧЕСТВО:</color> {entry.amount}";
    }
    /// <summary>
    /// Puts back the block state saved in Open; it has no effect if input was never captured.
    /// </summary>
    private void RestoreInput() {
        if (inputCaptured && PlayerInputController.I != null) PlayerInputController.I.SetBlockInput(inputWasBlocked, true);
        inputCaptured = false;
    }
    /// <summary>
    /// Unsubscribes events, releases navigation, and restores input in case the object is destroyed
    /// while the window is open.
    /// </summary>
    protected override void OnDestroy() {
        if (Storage.I != null) Storage.I.Changed -= Refresh;
        if (ForgeManager.I != null) ForgeManager.I.MoneyChanged -= RefreshMoney;
        UIKeyboardNavigation.Close(this);
        RestoreInput();
        base.OnDestroy();
    }
    /// <summary>
    /// Aggregated row for one item: total amount over all stacks and their combined quality.
    /// </summary>
    private sealed class Entry {
        public Item item;
        public int amount;
        public ItemQualityData quality;
    }
}
