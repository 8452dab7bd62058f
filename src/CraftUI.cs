/*
 * Drives a modal crafting window that serves one ICraftUIClient at a time, listing its recipes,
 * letting the player step between them and starting the selected one through the client. Open
 * blocks player input, clones the preview panel into one card per recipe, selects the first recipe
 * and fades and scales the window in. Switching recipes runs a slide coroutine, and the selection
 * is committed only when it ends. RefreshSelection then rebuilds the ingredient rows and button
 * states, and it also runs whenever Storage raises Changed. Closing reverses the transition, then
 * FinishHideWindow clears all state, restores input and tells the client whether a craft started
 * or the window simply closed.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CraftUI : Singleton<CraftUI>
{
    /// <summary>
    /// Both durations are measured in unscaled time, so the window animates while the game is
    /// paused; a zero duration makes BeginWindowTransition finish the transition at once.
    /// </summary>
    [SerializeField, Min(0f)] private float windowOpenDuration = 0.25f;
    [SerializeField, Min(0f)] private float windowCloseDuration = 0.18f;
    /// <summary>
    /// Multiplies the layout's authored scale while hidden: opening grows from this factor to 1 and
    /// closing shrinks back toward it.
    /// </summary>
    [SerializeField, Range(0.8f, 1f)] private float windowHiddenScale = 0.96f;
    [SerializeField, Min(0f)] private float recipeGap = 10f;
    /// <summary>
    /// Kept above zero because SlideToRecipe divides elapsed time by it.
    /// </summary>
    [SerializeField, Min(0.01f)] private float recipeSlideDuration = 0.25f;

    [Header("Root")]
    [SerializeField] private GameObject window;
    [SerializeField] private Button closeButton;
    [SerializeField] private TMP_Text windowTitle;
    [SerializeField] private TMP_Text windowSubtitle;

    [Header("Recipes")]
    [SerializeField] private Transform recipesRoot;

    [Header("Preview")]
    [SerializeField] private TMP_Text resultTitle;
    [SerializeField] private Image resultIcon;
    [SerializeField] private Transform ingredientsRoot;
    [SerializeField] private UIScope ingredientTemplate;
    [SerializeField] private TMP_Text recipeStatusText;
    [SerializeField] private Button startButton;
    [SerializeField] private TMP_Text startButtonText;
    [SerializeField] private Button previousRecipeButton;
    [SerializeField] private Button nextRecipeButton;

    /// <summary>
    /// recipeViews and visibleRecipes are parallel lists: entry i of each belongs to the same
    /// recipe, and RefreshSelection indexes both with one counter.
    /// </summary>
    private readonly List<GameObject> recipeViews = new List<GameObject>();
    private readonly List<GameObject> ingredientViews = new List<GameObject>();
    private readonly List<CraftRecipe> visibleRecipes = new List<CraftRecipe>();

    private ICraftUIClient activeClient;
    private CraftRecipe selectedRecipe;
    /// <summary>
    /// -1 means no recipe is selected, which happens when the window is closed or the client offers
    /// no usable recipes.
    /// </summary>
    private int selectedRecipeIndex = -1;
    /// <summary>
    /// Records the frame on which Open ran, so that LateUpdate does not read confirm on that same
    /// frame.
    /// </summary>
    private int openedFrame = -1;
    /// <summary>
    /// inputWasBlocked holds the block state from before opening, and inputBlockCaptured stops a
    /// reopen from overwriting it with the already-blocked state.
    /// </summary>
    private bool inputWasBlocked;
    private bool inputBlockCaptured;
    private Coroutine recipeSlide;
    /// <summary>
    /// The detail panel, found as the parent of resultTitle, is also the template that
    /// RebuildRecipes clones for every card, so card child paths must match it.
    /// </summary>
    private RectTransform recipePreview;
    /// <summary>
    /// The preview's position in recipesRoot local space; every card is placed as a horizontal
    /// offset from it.
    /// </summary>
    private Vector2 recipeCenter;
    private float recipeSpacing;
    private CanvasGroup windowGroup;
    private CanvasGroup layoutGroup;
    private Transform layoutTransform;
    private Vector3 layoutScale;
    private Image backdrop;
    private Color backdropColor;
    private bool windowAnimating;
    private bool windowClosing;
    private float windowElapsed;
    private float windowStartAlpha;
    private float backdropStartAlpha;
    private Vector3 windowStartScale;
    /// <summary>
    /// Set when TryStart succeeds and held until the close animation ends, so the client gets
    /// OnCraftStarted instead of OnCraftUIClosed; Open refuses new clients while it is set.
    /// </summary>
    private CraftRecipe pendingStartedRecipe;
    /// <summary>
    /// Stays true during the closing animation, because the window is deactivated only in
    /// FinishHideWindow.
    /// </summary>
    public bool IsOpen => activeClient != null && window.activeSelf;

    /// <summary>
    /// Requires the window's first child to be the animated layout and the window itself to carry
    /// an Image used as the backdrop. The authored backdrop alpha is kept as the target for
    /// opening, and missing CanvasGroups are added.
    /// </summary>
    private void Start()
    {
        layoutTransform = window.transform.GetChild(0);
        layoutScale = layoutTransform.localScale;
        windowGroup = window.GetComponent<CanvasGroup>();
        if (windowGroup == null) windowGroup = window.AddComponent<CanvasGroup>();
        windowGroup.alpha = 1f;
        layoutGroup = layoutTransform.GetComponent<CanvasGroup>();
        if (layoutGroup == null) layoutGroup = layoutTransform.gameObject.AddComponent<CanvasGroup>();
        backdrop = window.GetComponent<Image>();
        backdropColor = backdrop.color;
        recipePreview = (RectTransform)resultTitle.transform.parent;
        recipeCenter = recipesRoot.InverseTransformPoint(recipePreview.position);
        ingredientTemplate.gameObject.SetActive(false);
        window.SetActive(false);

        closeButton.onClick.AddListener(Close);
        startButton.onClick.AddListener(StartSelectedRecipe);
        previousRecipeButton.onClick.AddListener(() => SelectAdjacentRecipe(-1));
        nextRecipeButton.onClick.AddListener(() => SelectAdjacentRecipe(1));
        // The Storage subscription is made only if Storage exists when Start runs; OnDestroy
        // removes it.
        if (Storage.I != null) Storage.I.Changed += RefreshSelection;
    }

    private void LateUpdate()
    {
        // The transition advances before any input checks. While closing, navigation and confirm
        // are ignored.
        UpdateWindowTransition();
        if (windowClosing) return;

        if (!IsOpen) return;

        Vector2Int direction = InputS.GetPressedNavigationDirection();
        // Left, up or the left shoulder selects the previous recipe, and right, down or the right
        // shoulder selects the next. If both sides are pressed, the previous recipe wins.
        if (direction.x < 0 || direction.y > 0 || Gamepad.current?.leftShoulder.wasPressedThisFrame == true)
            SelectAdjacentRecipe(-1);
        else if (direction.x > 0 || direction.y < 0 || Gamepad.current?.rightShoulder.wasPressedThisFrame == true)
            SelectAdjacentRecipe(1);

        // Skipping confirm on the opening frame keeps the press that opened the window from also
        // starting a recipe.
        if (Time.frameCount == openedFrame) return;
        if (InputS.ConsumeConfirmPressed()) StartSelectedRecipe();
    }

    /// <summary>
    /// Notifies the client in the same way as FinishHideWindow. activeClient and the pending recipe
    /// are cleared before the callback, so they are already null while it runs.
    /// </summary>
    protected override void OnDestroy()
    {
        if (Storage.I != null) Storage.I.Changed -= RefreshSelection;
        UIKeyboardNavigation.Close(this);
        RestoreInputState();
        ICraftUIClient client = activeClient;
        CraftRecipe startedRecipe = pendingStartedRecipe;
        activeClient = null;
        pendingStartedRecipe = null;
        if (startedRecipe != null) client?.OnCraftStarted(startedRecipe);
        else client?.OnCraftUIClosed();
        base.OnDestroy();
    }

    /// <summary>
    /// Returns false for a null client or while a started recipe waits for the close animation. A
    /// different active client is dismissed immediately through FinishHideWindow, which sends that
    /// client its callback; the same client only gets a rebuild. If the window was still visible,
    /// for example part way through closing, the open animation continues from the current alpha
    /// and scale instead of snapping back to hidden.
    /// </summary>
    public bool Open(ICraftUIClient client)
    {
        if (client == null) return false;
        if (pendingStartedRecipe != null) return false;
        if (activeClient != null && !ReferenceEquals(activeClient, client)) FinishHideWindow();

        bool wasOpen = window.activeSelf;
        CaptureAndBlockInput();
        windowClosing = false;
        activeClient = client;
        window.SetActive(true);
        openedFrame = Time.frameCount;

        windowTitle.text = client.WindowTitle;
        windowSubtitle.text = client.WindowSubtitle;
        RebuildRecipes();
        SelectFirstRecipe();
        // Focus is chosen after SelectFirstRecipe, so the start button's interactable state
        // already reflects whether the first recipe can start.
        UIKeyboardNavigation.Open(this, window, Close, GetInitialFocusButton(), true);
        if (!wasOpen)
        {
            layoutGroup.alpha = 0f;
            SetBackdropAlpha(0f);
            layoutTransform.localScale = layoutScale * windowHiddenScale;
        }
        BeginWindowTransition(false);
        return true;
    }

    public bool IsOpenFor(ICraftUIClient client)
    {
        return ReferenceEquals(activeClient, client) && window.activeSelf;
    }

    public void Refresh(ICraftUIClient client)
    {
        // Calls for a client other than the active one are ignored.
        if (ReferenceEquals(activeClient, client)) RefreshSelection();
    }

    public void Close()
    {
        Close(null);
    }

    public void Close(ICraftUIClient client)
    {
        // A null client closes whatever is open, while a non-null client can only close its own
        // window. Calls made during an ongoing close are ignored.
        if (client != null && !ReferenceEquals(activeClient, client)) return;
        if (!IsOpen || windowClosing) return;

        HideWindow();
    }

    /// <summary>
    /// Center and spacing are recomputed from the preview's current layout on every rebuild. For
    /// example, a preview 300 wide with recipeGap 10 places cards 310 apart.
    /// </summary>
    private void RebuildRecipes()
    {
        StopRecipeSlide();
        ClearViews(recipeViews);
        ClearViews(ingredientViews);
        visibleRecipes.Clear();
        recipeCenter = recipesRoot.InverseTransformPoint(recipePreview.position);
        recipeSpacing = recipePreview.rect.width + recipeGap;  // controls horizontal gap between recipe cards

        if (activeClient == null) return;

        foreach (CraftRecipe recipe in activeClient.Recipes)
        {
            // Null recipes and recipes without a result are skipped, so a visibleRecipes index can
            // differ from the recipe's position in the client's list.
            if (recipe == null || recipe.Result == null) continue;

            GameObject viewObject = Instantiate(recipePreview.gameObject, recipesRoot);

            Image viewResultIcon = viewObject.transform.Find("ResultIconFrame/ResultIcon").GetComponent<Image>();
            viewResultIcon.sprite = recipe.Result.Icon;
            viewResultIcon.enabled = recipe.Result.Icon != null;
            viewObject.transform.Find("ResultTitle").GetComponent<TMP_Text>().text = recipe.Result.Title;

            Button button = viewObject.AddComponent<Button>();
            button.targetGraphic = viewObject.GetComponent<Image>();
            // Mode None keeps keyboard navigation off the cards; clicks and LateUpdate input
            // handle selection instead.
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            button.transition = Selectable.Transition.None;
            // The index is read before the Add calls, so each click closure keeps its own card's
            // position.
            int recipeIndex = visibleRecipes.Count;
            button.onClick.AddListener(() => SelectRecipe(recipe, recipeIndex));
            recipeViews.Add(viewObject);
            visibleRecipes.Add(recipe);
        }
    }

    /// <summary>
    /// Selects immediately, without a slide, and picks nothing when the list is empty.
    /// </summary>
    private void SelectFirstRecipe()
    {
        selectedRecipeIndex = visibleRecipes.Count > 0 ? 0 : -1;
        selectedRecipe = selectedRecipeIndex >= 0 ? visibleRecipes[selectedRecipeIndex] : null;
        RefreshSelection();
    }

    private void SelectRecipe(CraftRecipe recipe, int recipeIndex)
    {
        // Requests made during a close, during a running slide or for the current index are
        // dropped, not queued.
        if (windowClosing || recipeSlide != null || recipeIndex == selectedRecipeIndex) return;

        recipeSlide = StartCoroutine(SlideToRecipe(recipe, recipeIndex));
    }

    /// <summary>
    /// Hides the detail panel and disables the navigation and start buttons, then moves the cards
    /// by a fractional index: card i sits at (i - target) * spacing from the center. Going from 0
    /// to 1 with spacing 310, at t = 0.5 card 0 is at -155 and card 1 at +155. Only cards within
    /// one of the two indices are shown.
    /// </summary>
    private IEnumerator SlideToRecipe(CraftRecipe recipe, int recipeIndex)
    {
        int fromIndex = selectedRecipeIndex;
        recipePreview.gameObject.SetActive(false);
        previousRecipeButton.interactable = false;
        nextRecipeButton.interactable = false;
        startButton.interactable = false;

        for (float elapsed = 0f; elapsed < recipeSlideDuration; elapsed += Time.unscaledDeltaTime)
        {
            float t = Mathf.SmoothStep(0f, 1f, elapsed / recipeSlideDuration);
            float target = Mathf.Lerp(fromIndex, recipeIndex, t);
            for (int i = 0; i < recipeViews.Count; i++)
            {
                bool visible = i >= Mathf.Min(fromIndex, recipeIndex) - 1 && i <= Mathf.Max(fromIndex, recipeIndex) + 1;
                recipeViews[i].SetActive(visible);
                ((RectTransform)recipeViews[i].transform).anchoredPosition = recipeCenter + new Vector2((i - target) * recipeSpacing, 0f);
            }
            yield return null;
        }

        // recipeSlide is cleared before RefreshSelection, so that method re-enables the buttons
        // and places the neighbour cards instead of leaving positions to the slide.
        recipeSlide = null;
        selectedRecipe = recipe;
        selectedRecipeIndex = recipeIndex;
        RefreshSelection();
        recipePreview.gameObject.SetActive(true);
        UIKeyboardNavigation.Refresh(this, GetRecipeButton(selectedRecipeIndex));
    }

    /// <summary>
    /// With nothing selected, either direction picks index 0. The ends do not wrap: with 3 recipes
    /// and index 2, direction +1 gives 3, which is ignored.
    /// </summary>
    private void SelectAdjacentRecipe(int direction)
    {
        if (visibleRecipes.Count == 0) return;

        int index = selectedRecipeIndex < 0 ? 0 : selectedRecipeIndex + direction;
        if (index < 0 || index >= visibleRecipes.Count) return;
        SelectRecipe(visibleRecipes[index], index);
    }

    /// <summary>
    /// Rebuilds every card's ingredient list and the detail panel. Outside a slide only the cards
    /// directly before and after the selection are shown, one spacing left and right of center,
    /// while the selected recipe appears in the preview itself. During a slide, card positions are
    /// left to the coroutine.
    /// </summary>
    private void RefreshSelection()
    {
        if (activeClient == null) return;

        ClearViews(ingredientViews);
        bool hasSelection = selectedRecipe != null && selectedRecipe.Result != null;
        previousRecipeButton.interactable = recipeSlide == null && selectedRecipeIndex > 0;
        nextRecipeButton.interactable = recipeSlide == null && hasSelection && selectedRecipeIndex < visibleRecipes.Count - 1;
        int previousIndex = selectedRecipeIndex - 1;
        int nextIndex = selectedRecipeIndex + 1;
        for (int i = 0; i < recipeViews.Count; i++)
        {
            RefreshCardIngredients(recipeViews[i].transform, visibleRecipes[i]);
            if (recipeSlide != null) continue;
            bool visible = hasSelection && (i == previousIndex || i == nextIndex);
            recipeViews[i].SetActive(visible);
            if (visible) ((RectTransform)recipeViews[i].transform).anchoredPosition = recipeCenter + new Vector2(i == previousIndex ? -recipeSpacing : recipeSpacing, 0f);
        }

        resultTitle.text = hasSelection ? selectedRecipe.Result.Title : "Выберите рецепт";

        resultIcon.sprite = hasSelection ? selectedRecipe.Result.Icon : null;
        resultIcon.enabled = hasSelection && selectedRecipe.Result.Icon != null;

        if (!hasSelection)
        {
            recipeStatusText.text = "Нет доступных рецептов";
            startButton.interactable = false;
            SetStartButtonText("НЕДОСТУПНО");
            UIKeyboardNavigation.Refresh(this, null);
            return;
        }

        foreach (RecipeIngredient ingredient in selectedRecipe.Ingredients)
        {
            // Rows are skipped for a null item or a non-positive amount. A missing Storage counts
            // as owning 0, and a short count is tinted red.
            if (ingredient.Item == null || ingredient.Amount <= 0) continue;

            int owned = Storage.I != null ? Storage.I.GetAmount(ingredient.Item) : 0;
            bool enough = owned >= ingredient.Amount;
            UIScope view = Instantiate(ingredientTemplate, ingredientsRoot);
            view.gameObject.SetActive(true);
            view.Image("Icon").sprite = ingredient.Item.Icon;
            view.Text("Name").text = ingredient.Item.Title;
            view.Text("Count").text = $"{owned}/{ingredient.Amount}";
            if (!enough) view.Text("Count").color = new Color(1f, 0.38f, 0.28f);
            ingredientViews.Add(view.gameObject);
        }

        // Readiness is decided by the client, not by the counts shown. The start button stays
        // disabled while a slide runs.
        bool canStart = activeClient.CanStart(selectedRecipe);
        recipeStatusText.text = canStart ? activeClient.ReadyStatusText : "Не хватает ресурсов или места в хранилище";
        startButton.interactable = recipeSlide == null && canStart;
        SetStartButtonText(canStart ? activeClient.StartButtonText : "НЕДОСТУПНО");
        UIKeyboardNavigation.Refresh(this, null);
    }

    /// <summary>
    /// When TryStart fails, the refreshed status line is replaced with the failure message. On
    /// success the recipe is stored and the window closes, and the client hears OnCraftStarted only
    /// after the animation.
    /// </summary>
    private void StartSelectedRecipe()
    {
        if (windowClosing || recipeSlide != null || activeClient == null || selectedRecipe == null) return;

        ICraftUIClient client = activeClient;
        CraftRecipe recipe = selectedRecipe;
        if (!client.TryStart(recipe))
        {
            RefreshSelection();
            recipeStatusText.text = "Не хватает ресурсов или места в хранилище";
            return;
        }

        pendingStartedRecipe = recipe;
        HideWindow();
    }

    private void HideWindow()
    {
        StopRecipeSlide();
        UIKeyboardNavigation.Close(this);
        BeginWindowTransition(true);
    }

    /// <summary>
    /// Takes the current alpha, backdrop alpha and scale as start values, so reversing
    /// mid-animation continues smoothly. Raycasts stay blocked while closing so clicks do not pass
    /// through the fading window. With a zero duration, one update runs now with t = 1 and
    /// completes the transition, including FinishHideWindow when closing.
    /// </summary>
    private void BeginWindowTransition(bool closing)
    {
        windowClosing = closing;
        windowAnimating = true;
        windowElapsed = 0f;
        windowStartAlpha = layoutGroup.alpha;
        backdropStartAlpha = backdrop.color.a;
        windowStartScale = layoutTransform.localScale;
        windowGroup.interactable = !closing;
        windowGroup.blocksRaycasts = true;
        if ((closing ? windowCloseDuration : windowOpenDuration) <= 0f) UpdateWindowTransition();
    }

    private void UpdateWindowTransition()
    {
        if (!windowAnimating) return;

        windowElapsed += Time.unscaledDeltaTime;
        float duration = windowClosing ? windowCloseDuration : windowOpenDuration;
        float t = duration > 0f ? Mathf.Clamp01(windowElapsed / duration) : 1f;
        float eased = Mathf.SmoothStep(0f, 1f, t);

        layoutGroup.alpha = Mathf.Lerp(windowStartAlpha, windowClosing ? 0f : 1f, eased);
        // On open the backdrop runs 1.25 times faster, so with a 0.25 s open it is fully faded in
        // at 0.2 s; on close it follows plain t.
        float backdropT = windowClosing ? t : Mathf.Clamp01(t * 1.25f);
        SetBackdropAlpha(Mathf.Lerp(backdropStartAlpha, windowClosing ? 0f : backdropColor.a, Mathf.SmoothStep(0f, 1f, backdropT)));
        layoutTransform.localScale = Vector3.Lerp(windowStartScale, layoutScale * (windowClosing ? windowHiddenScale : 1f), eased);

        if (t < 1f) return;

        windowAnimating = false;
        if (windowClosing) FinishHideWindow();
    }

    /// <summary>
    /// Keeps the authored backdrop RGB and changes only alpha.
    /// </summary>
    private void SetBackdropAlpha(float alpha)
    {
        Color color = backdropColor;
        color.a = alpha;
        backdrop.color = color;
    }

    /// <summary>
    /// Also called by Open when switching clients. The window is hidden and input is restored
    /// before the client callback, so IsOpen is already false inside it.
    /// </summary>
    private void FinishHideWindow()
    {
        windowAnimating = false;
        StopRecipeSlide();
        UIKeyboardNavigation.Close(this);

        ICraftUIClient client = activeClient;
        CraftRecipe startedRecipe = pendingStartedRecipe;
        activeClient = null;
        pendingStartedRecipe = null;

        window.SetActive(false);
        layoutTransform.localScale = layoutScale;
        windowGroup.blocksRaycasts = false;
        selectedRecipe = null;
        selectedRecipeIndex = -1;
        ClearViews(recipeViews);
        visibleRecipes.Clear();
        ClearViews(ingredientViews);
        RestoreInputState();

        if (startedRecipe != null) client?.OnCraftStarted(startedRecipe);
        else client?.OnCraftUIClosed();
    }

    /// <summary>
    /// Falls back to the close button when the selected recipe cannot start.
    /// </summary>
    private Button GetInitialFocusButton()
    {
        return startButton.interactable ? startButton : closeButton;
    }

    private Button GetRecipeButton(int index)
    {
        if (index < 0 || index >= recipeViews.Count) return null;

        GameObject view = recipeViews[index];
        if (view == null || !view.activeInHierarchy) return null;

        return view.GetComponent<Button>();
    }

    /// <summary>
    /// With an InputPromptText present, the confirm-input prompt tag is put before the label.
    /// </summary>
    private void SetStartButtonText(string value)
    {
        InputPromptText prompt = startButtonText.GetComponent<InputPromptText>();
        if (prompt != null) prompt.SetText("{input:Confirm}  " + value);
        else startButtonText.text = value;
    }

    /// <summary>
    /// Also re-shows the preview that a slide hid; the null check covers the case where Start has
    /// not yet set recipePreview.
    /// </summary>
    private void StopRecipeSlide()
    {
        if (recipeSlide != null) StopCoroutine(recipeSlide);
        recipeSlide = null;
        if (recipePreview != null) recipePreview.gameObject.SetActive(true);
    }

    /// <summary>
    /// The container's first child stays as a hidden template, and every later child is removed
    /// from the end. Rows are deactivated before Destroy because Unity defers destruction to the
    /// end of the frame, so stale rows would otherwise still show and take layout space this frame.
    /// </summary>
    private void RefreshCardIngredients(Transform view, CraftRecipe recipe)
    {
        Transform container = view.Find("IngredientsScroll/Viewport/Ingredients");
        GameObject template = container.GetChild(0).gameObject;
        template.SetActive(false);
        for (int i = container.childCount - 1; i > 0; i--)
        {
            container.GetChild(i).gameObject.SetActive(false);
            Object.Destroy(container.GetChild(i).gameObject);
        }

        foreach (RecipeIngredient ingredient in recipe.Ingredients)
        {
            if (ingredient.Item == null || ingredient.Amount <= 0) continue;
            Transform child = Instantiate(template, container).transform;
            child.gameObject.SetActive(true);
            child.Find("Icon").GetComponent<Image>().sprite = ingredient.Item.Icon;
            child.Find("Name").GetComponent<TMP_Text>().text = ingredient.Item.Title;
            int owned = Storage.I != null ? Storage.I.GetAmount(ingredient.Item) : 0;
            TMP_Text count = child.Find("Count").GetComponent<TMP_Text>();
            count.text = $"{owned}/{ingredient.Amount}";
            if (owned < ingredient.Amount) count.color = new Color(1f, 0.38f, 0.28f);
        }
    }

    private void CaptureAndBlockInput()
    {
        // Does nothing if input was already captured or there is no PlayerInputController. Any
        // running character action is stopped before input is blocked.
        if (inputBlockCaptured || PlayerInputController.I == null) return;
        inputWasBlocked = PlayerInputController.I.IsInputBlocked;
        inputBlockCaptured = true;
        CharacterActions.I?.Stop();
        PlayerInputController.I.SetBlockInput(true, true);
    }

    private void RestoreInputState()
    {
        // Restores the pre-open block state only once per capture, and clears the flag even if the
        // controller has gone.
        if (!inputBlockCaptured) return;
        if (PlayerInputController.I != null) PlayerInputController.I.SetBlockInput(inputWasBlocked, true);
        inputBlockCaptured = false;
    }

    /// <summary>
    /// Uses the same deactivate-then-destroy order as RefreshCardIngredients; entries that were
    /// already destroyed are skipped.
    /// </summary>
    private static void ClearViews(List<GameObject> views)
    {
        foreach (GameObject view in views)
        {
            if (view == null) continue;
            view.SetActive(false);
            Destroy(view);
        }
        views.Clear();
    }
}
