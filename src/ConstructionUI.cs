/*
 * Runs the construction window for a drafting table. Open checks that no other navigation scope is
 * open and that the needed singletons exist, then blocks player input, fits the layout to the
 * canvas and fills a grid with the selected category's buildings. Selecting an item redraws the
 * details and requirement rows. Update eases the fade, redraws when the money or stock hash
 * changes, and handles tab, arrow and confirm input. TryBuildSelected closes the window at once
 * and starts placement with a callback that reopens it, while Close only starts a fade that ends
 * in FinishClose.
 */
using System;
using System.Collections.Generic;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[DefaultExecutionOrder(-1700)]
public sealed class ConstructionUI : Singleton<ConstructionUI>
{
    /// <summary>
    /// Width of a grid row: a vertical step in MoveSelection moves the index by this many items.
    /// </summary>
    private const int GridColumns = 4;
    /// <summary>
    /// The grid is padded with placeholder slots up to this count, so a category with 3 buildings
    /// gets 5 empty slots and a category with 8 or more gets none.
    /// </summary>
    private const int MinimumSlotCount = 8;

    [SerializeField] private GameObject window;
    [SerializeField] private RectTransform layout;
    [SerializeField] private CanvasGroup windowGroup;
    [SerializeField] private CanvasGroup detailsGroup;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button startButton;
    [SerializeField] private InputPromptText startPrompt;
    [SerializeField] private TMP_Text balance;
    [SerializeField] private TMP_Text catalogCount;
    [SerializeField] private Transform itemsRoot;
    [SerializeField] private ConstructionItemView itemTemplate;
    [SerializeField] private ScrollRect itemsScroll;
    [SerializeField] private Image detailIcon;
    [SerializeField] private TMP_Text detailTitle;
    [SerializeField] private TMP_Text detailDescription;
    [SerializeField] private TMP_Text requirementsTitle;
    [SerializeField] private Transform requirementsRoot;
    [SerializeField] private ConstructionRequirementView requirementTemplate;
    [SerializeField] private Sprite moneyIcon;
    [SerializeField] private Button previousCategoryButton;
    [SerializeField] private Button nextCategoryButton;
    [SerializeField] private List<Button> categoryButtons = new List<Button>();
    [SerializeField] private List<TMP_Text> categoryLabels = new List<TMP_Text>();
    [SerializeField] private Sprite categoryNormalSprite;
    [SerializeField] private Sprite categorySelectedSprite;
    /// <summary>
    /// Time scale of the exponential easing in Update; 0 makes every transition snap in one frame.
    /// </summary>
    [SerializeField, Min(0f)] private float animationDuration = 0.20f;

    /// <summary>
    /// views[i] always shows catalog[i], since BuildCatalog fills both lists together; placeholders
    /// are kept apart so selection can never land on them.
    /// </summary>
    private readonly List<ConstructionItemView> views = new List<ConstructionItemView>();
    private readonly List<GameObject> placeholderSlots = new List<GameObject>();
    private readonly List<ConstructionRequirementView> requirementViews = new List<ConstructionRequirementView>();
    private readonly List<Building> catalog = new List<Building>();
    private DraftingTable draftingTable;
    private GameObject currentInteractor;
    private BuildingMenu buildingMenu;
    private PlayerInputController inputController;
    private BuildingCategory selectedCategory;
    private int selectedIndex;
    /// <summary>
    /// Frame on which Open ran; input in Update and TryBuildSelected ignore it so the press that
    /// opened the window does not also act in it.
    /// </summary>
    private int openedFrame;
    /// <summary>
    /// Hash of money, affordability and stock taken at the last Refresh; Update compares against it
    /// to redraw when resources change elsewhere.
    /// </summary>
    private int stateHash;
    /// <summary>
    /// Input-block state from before Open, restored by FinishClose instead of simply unblocking.
    /// </summary>
    private bool inputWasBlocked;
    /// <summary>
    /// True while fading out; IsOpen reports false during this time, so Open, SelectItem and
    /// TryBuildSelected do nothing until FinishClose.
    /// </summary>
    private bool closing;
    private float nextRepeatTime;
    private Vector2Int heldDirection;
    /// <summary>
    /// Frame of the last successful build, which stops the button click and the confirm key from
    /// both building in one frame.
    /// </summary>
    private int buildFrame = -1;
    /// <summary>
    /// Fit scale computed in Open; Update eases toward it, or toward 96% of it while closing.
    /// </summary>
    private float layoutScale = 1f;

    public bool IsOpen => window != null && window.activeSelf && !closing;

    private void Start()
    {
        // Missing canvas groups are fetched or added here so the fade code can use them without
        // null checks.
        if (windowGroup == null)
        {
            windowGroup = window.GetComponent<CanvasGroup>();
            if (windowGroup == null) windowGroup = window.AddComponent<CanvasGroup>();
        }

        if (detailsGroup == null)
        {
            detailsGroup = detailTitle.transform.parent.GetComponent<CanvasGroup>();
            if (detailsGroup == null) detailsGroup = detailTitle.transform.parent.gameObject.AddComponent<CanvasGroup>();
        }

        // Templates stay hidden and are only cloned.
        itemTemplate.gameObject.SetActive(false);
        requirementTemplate.gameObject.SetActive(false);
        window.SetActive(false);
        closeButton.onClick.AddListener(Close);
        startButton.onClick.AddListener(() => TryBuildSelected());
        previousCategoryButton.onClick.AddListener(() => SelectAdjacentCategory(-1));
        nextCategoryButton.onClick.AddListener(() => SelectAdjacentCategory(1));
        for (int i = 0; i < categoryButtons.Count; i++)
        {
            // Copied per iteration so each listener keeps its own index; button order must follow
            // the BuildingCategory values.
            int categoryIndex = i;
            categoryButtons[i].onClick.AddListener(() => SelectCategory((BuildingCategory)categoryIndex));
        }
    }

    public bool Open(DraftingTable source, GameObject interactor)
    {
        if (source == null || IsOpen || closing || UIKeyboardNavigation.HasOpenScope
            || PlayerInputController.I == null || ForgeManager.I == null || Storage.I == null
            || BuildingMenu.I == null || BuildingSystem.I == null || !isActiveAndEnabled)
        {
            return false;
        }

        draftingTable = source;
        // The interactor's position becomes the placement start in TryBuildSelected, so the player
        // object is used when none is given.
        currentInteractor = interactor != null ? interactor : PlayerInputController.I.gameObject;
        buildingMenu = BuildingMenu.I;
        inputController = PlayerInputController.I;
        inputWasBlocked = inputController.IsInputBlocked;
        inputController.SetBlockInput(true, true);
        openedFrame = Time.frameCount;
        // The selection resets, but selectedCategory is kept from the last time the window was
        // open.
        selectedIndex = 0;
        heldDirection = Vector2Int.zero;
        closing = false;
        window.SetActive(true);
        // The window starts transparent and at 96% scale; Update eases both to full.
        windowGroup.alpha = 0f;
        windowGroup.interactable = true;
        windowGroup.blocksRaycasts = true;
        var canvasRect = (RectTransform)layout.GetComponentInParent<Canvas>().rootCanvas.transform;
        // Shrinks the layout to fit the root canvas with a 64 px horizontal and 48 px vertical
        // margin, never enlarging it; a 1200-wide layout on a 1024-wide canvas gets (1024-64)/1200
        // = 0.8.
        layoutScale = Mathf.Min(1f,
            (canvasRect.rect.width - 64f) / layout.rect.width,
            (canvasRect.rect.height - 48f) / layout.rect.height);
        // Floor for tiny or zero-sized canvases.
        layoutScale = Mathf.Max(0.1f, layoutScale);
        layout.localScale = Vector3.one * layoutScale * 0.96f;
        SelectCategory(selectedCategory, false);
        // Registers the window as a navigation scope with Close as its cancel action; the
        // IsTopScope checks below depend on this.
        UIKeyboardNavigation.Open(this, window, Close, null, true);
        return true;
    }

    public void SelectCategory(BuildingCategory category) => SelectCategory(category, true);

    /// <summary>
    /// Always rebuilds the whole grid, even for the current category, and selects the first item.
    /// </summary>
    private void SelectCategory(BuildingCategory category, bool playSound)
    {
        selectedCategory = category;
        selectedIndex = 0;
        BuildCatalog();
        RefreshCategoryButtons();
        Refresh();
        if (playSound)
            SoundManager.I?.PlaySound(SoundID.UISelect);
    }

    private void BuildCatalog()
    {
        ClearCatalog();
        var buildings = new List<Building>();
        foreach (Building building in buildingMenu.ForgeBuildings)
        {
            if (building != null && building.Category == selectedCategory)
                buildings.Add(building);
        }
        // Cheapest first, ties by ordinal name: Stool 20, Anvil 50, Bench 50 come out in that
        // order.
        buildings.Sort((left, right) =>
        {
            int costComparison = left.MoneyCost.CompareTo(right.MoneyCost);
            return costComparison != 0
                ? costComparison
                : string.Compare(left.Name, right.Name, StringComparison.Ordinal);
        });
        foreach (Building building in buildings)
        {
            // Taken before Add, so it equals this building's position in both catalog and views.
            int index = catalog.Count;
            catalog.Add(building);
            ConstructionItemView view = Instantiate(itemTemplate, itemsRoot);
            view.name = building.Name;
            view.gameObject.SetActive(true);
            view.Bind(building, () => SelectItem(index));
            views.Add(view);
        }
        for (int i = catalog.Count; i < MinimumSlotCount; i++)
        {
            ConstructionItemView view = Instantiate(itemTemplate, itemsRoot);
            view.name = $"Empty Slot {i + 1}";
            view.gameObject.SetActive(true);
            view.PreparePlaceholder();
            placeholderSlots.Add(view.gameObject);
        }
        catalogCount.text = $"{GetCategoryTitle(selectedCategory)}  ·  {catalog.Count}";
        // Scrolls back to the top after each rebuild.
        itemsScroll.verticalNormalizedPosition = 1f;
    }

    private void RefreshCategoryButtons()
    {
        for (int i = 0; i < categoryButtons.Count; i++)
        {
            // Button i stands for the category whose integer value is i.
            bool selected = i == (int)selectedCategory;
            Image image = categoryButtons[i].GetComponent<Image>();
            if (image != null)
                image.sprite = selected ? categorySelectedSprite : categoryNormalSprite;
            if (i < categoryLabels.Count && categoryLabels[i] != null)
            {
                categoryLabels[i].color = selected
                    ? new Color(0.94f, 0.68f, 0.30f)
                    : new Color(0.48f, 0.62f, 0.61f);
            }
        }
    }

    public void SelectItem(int index)
    {
        // Ignores calls while closing and indices outside the current catalog.
        if (!IsOpen || index < 0 || index >= catalog.Count)
            return;
        selectedIndex = index;
        // Dims the details, which Update then eases back to full alpha.
        detailsGroup.alpha = 0.35f;
        Refresh();
        SoundManager.I?.PlaySound(SoundID.UISelect);
    }

    /// <summary>
    /// Rebuilds the requirement rows from scratch each call and stores the new hash, so Update does
    /// not redraw again right away.
    /// </summary>
    private void Refresh()
    {
        int money = ForgeManager.I != null ? ForgeManager.I.Money : 0;
        balance.text = money.ToString();
        ClearRequirements();

        for (int i = 0; i < views.Count; i++)
            views[i].SetSelected(i == selectedIndex);

        // Empty category: the details are blanked and the start button is shown but disabled.
        if (catalog.Count == 0)
        {
            detailIcon.enabled = false;
            detailTitle.text = "";
            detailDescription.text = "";
            requirementsTitle.text = "ТРЕБУЕМЫЕ РЕСУРСЫ";
            startButton.gameObject.SetActive(true);
            startButton.interactable = false;
            startPrompt.SetText("НЕДОСТУПНО");
            stateHash = GetStateHash();
            return;
        }

        // Keeps the index valid if the catalog has shrunk.
        selectedIndex = Mathf.Clamp(selectedIndex, 0, catalog.Count - 1);
        Building building = catalog[selectedIndex];
        bool canStart = buildingMenu.CanPurchaseForForge(building);

        detailIcon.sprite = building.Icon;
        detailIcon.enabled = building.Icon != null;
        detailTitle.text = building.Name.ToUpperInvariant();
        detailDescription.text = string.IsNullOrWhiteSpace(building.Description)
            ? "Постройка для обустройства кузницы."
            : building.Description;

        requirementsTitle.text = "ТРЕБУЕМЫЕ РЕСУРСЫ";
        // A money row is shown only for a positive coin cost; item rows skip null items and
        // non-positive amounts.
        if (building.MoneyCost > 0)
            CreateRequirement(moneyIcon, "Монеты", money, building.MoneyCost);
        foreach (Building.Cost cost in building.ItemCosts)
        {
            if (cost.item == null || cost.amount <= 0)
                continue;
            // Storage.I is read directly here; Open refused to open without it.
            CreateRequirement(cost.item.Icon, cost.item.Title, Storage.I.GetAmount(cost.item), cost.amount);
        }

        startButton.gameObject.SetActive(true);
        startButton.interactable = canStart;
        // The doubled braces yield a literal {input:Confirm} token in the prompt text.
        startPrompt.SetText(canStart ? $"{{input:Confirm}}  ПОСТРОИТЬ" : "НЕДОСТУПНО");
        stateHash = GetStateHash();
    }

    private void CreateRequirement(Sprite icon, string title, int current, int required)
    {
        ConstructionRequirementView view = Instantiate(requirementTemplate, requirementsRoot);
        view.gameObject.SetActive(true);
        view.Bind(icon, title, current, required);
        requirementViews.Add(view);
    }

    public bool TryBuildSelected()
    {
        // Refuses on the opening frame, on a second build in the same frame, on an empty catalog,
        // or when another navigation scope is on top.
        if (!IsOpen || Time.frameCount == openedFrame || Time.frameCount == buildFrame
            || catalog.Count == 0 || !UIKeyboardNavigation.IsTopScope(this))
        {
            return false;
        }
        Building building = catalog[selectedIndex];
        // Affordability can change after the last redraw; the view is refreshed so the button
        // matches, and nothing is built.
        if (!buildingMenu.CanPurchaseForForge(building))
        {
            Refresh();
            return false;
        }
        buildFrame = Time.frameCount;
        // Copied before FinishClose clears the fields; the reopen callback captures these copies.
        DraftingTable source = draftingTable;
        GameObject interactor = currentInteractor;
        Vector3 startPosition = interactor != null ? interactor.transform.position : source.transform.position;
        FinishClose();
        // The callback calls Open again for the same table and interactor; Open returns false if
        // its checks fail then.
        BuildingSystem.I.BeginPlacement(building, startPosition, () => Open(source, interactor));
        return true;
    }

    private void Update()
    {
        if (window == null || !window.activeSelf)
            return;
        // Closes when the source table is destroyed or disabled.
        if (!closing && (draftingTable == null || !draftingTable.isActiveAndEnabled))
        {
            Close();
            return;
        }
        // Frame-rate independent easing on unscaled time, so it still runs at time scale 0; with
        // 0.2 s and 1/60 s frames, each frame covers 1 - e^-0.5 ≈ 0.39 of the gap.
        float transition = animationDuration <= 0f
            ? 1f
            : 1f - Mathf.Exp(-Time.unscaledDeltaTime * 6f / animationDuration);
        windowGroup.alpha = Mathf.Lerp(windowGroup.alpha, closing ? 0f : 1f, transition);
        layout.localScale = Vector3.Lerp(
            layout.localScale,
            Vector3.one * layoutScale * (closing ? 0.96f : 1f),
            transition);
        detailsGroup.alpha = Mathf.Lerp(detailsGroup.alpha, 1f, transition);
        if (closing)
        {
            // The lerp only approaches 0, so this threshold is what ends the fade.
            if (windowGroup.alpha < 0.005f)
                FinishClose();
            return;
        }
        if (GetStateHash() != stateHash)
            Refresh();

        // Input is ignored on the opening frame and while another navigation scope is on top.
        if (Time.frameCount <= openedFrame || !UIKeyboardNavigation.IsTopScope(this))
            return;
        if (InputS.WasTabLeftPressed())
            SelectAdjacentCategory(-1);
        else if (InputS.WasTabRightPressed())
            SelectAdjacentCategory(1);
        Vector2Int pressed = InputS.GetPressedNavigationDirection();
        Vector2Int held = InputS.GetHeldNavigationDirection();
        // Key repeat: a press moves at once, holding the same direction repeats after 0.35 s and
        // then every 0.12 s, and changing direction restarts the 0.35 s delay.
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

        // The primary-action press is consumed along with confirm before building.
        if (InputS.ConsumeConfirmPressed())
        {
            InputS.ConsumePrimaryActionPressed();
            TryBuildSelected();
        }
    }

    private void MoveSelection(Vector2Int direction)
    {
        if (catalog.Count == 0)
            return;
        // Horizontal input moves by one; vertical input moves by a full row, with up (y = 1)
        // subtracting 4, and x wins on diagonals. With 5 items, down from index 2 gives 6, clamped
        // to 4.
        int delta = direction.x != 0 ? direction.x : -direction.y * GridColumns;
        int next = Mathf.Clamp(selectedIndex + delta, 0, catalog.Count - 1);
        if (next != selectedIndex)
            SelectItem(next);
    }

    private void SelectAdjacentCategory(int direction)
    {
        // Wraps both ways; with three categories, going back from 0 gives (0 - 1 + 3) % 3 = 2.
        int count = Enum.GetValues(typeof(BuildingCategory)).Length;
        int index = ((int)selectedCategory + direction + count) % count;
        SelectCategory((BuildingCategory)index);
    }

    private int GetStateHash()
    {
        // Unchecked so overflow wraps. Folds money, each building's affordability and the stock of
        // each cost item with factor 31; without Storage only money counts.
        unchecked
        {
            int hash = ForgeManager.I != null ? ForgeManager.I.Money : 0;
            if (Storage.I == null) return hash;
            foreach (Building building in catalog)
            {
                hash = hash * 31 + (buildingMenu.CanPurchaseForForge(building) ? 1 : 0);
                foreach (Building.Cost cost in building.ItemCosts)
                    if (cost.item != null) hash = hash * 31 + Storage.I.GetAmount(cost.item);
            }
            return hash;
        }
    }

    /// <summary>
    /// Categories not listed get an empty title.
    /// </summary>
    private static string GetCategoryTitle(BuildingCategory category)
    {
        return category switch
        {
            BuildingCategory.Workstations => "СТАНКИ",
            BuildingCategory.Decor => "ДЕКОР",
            BuildingCategory.Comfort => "КОМФОРТ",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Only starts the fade; Update calls FinishClose once alpha is low, and turning off
    /// interactable blocks clicks meanwhile.
    /// </summary>
    public void Close()
    {
        if (!IsOpen)
            return;

        closing = true;
        windowGroup.interactable = false;
    }

    /// <summary>
    /// Lets a table close the window only if it is the one that opened it.
    /// </summary>
    public void Close(DraftingTable source)
    {
        if (draftingTable == source)
            Close();
    }

    /// <summary>
    /// Unregisters the navigation scope, restores the saved input-block state, drops references and
    /// destroys all spawned views. TryBuildSelected calls it directly to skip the fade.
    /// </summary>
    private void FinishClose()
    {
        UIKeyboardNavigation.Close(this);
        inputController?.SetBlockInput(inputWasBlocked, true);
        inputController = null;
        buildingMenu = null;
        draftingTable = null;
        currentInteractor = null;
        closing = false;
        window.SetActive(false);
        windowGroup.interactable = true;
        ClearCatalog();
        ClearRequirements();
    }

    private void ClearCatalog()
    {
        foreach (ConstructionItemView view in views)
            if (view != null) Destroy(view.gameObject);
        views.Clear();
        foreach (GameObject slot in placeholderSlots)
            if (slot != null) Destroy(slot);
        placeholderSlots.Clear();
        catalog.Clear();
    }

    private void ClearRequirements()
    {
        foreach (ConstructionRequirementView view in requirementViews)
            if (view != null) Destroy(view.gameObject);
        requirementViews.Clear();
    }

    /// <summary>
    /// When the object is disabled with the window showing, it closes at once so player input is
    /// not left blocked.
    /// </summary>
    private void OnDisable()
    {
        if (window != null && window.activeSelf)
            FinishClose();
    }
}
