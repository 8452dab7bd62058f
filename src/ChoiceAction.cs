/*
 * Provides a singleton popup that shows a horizontal strip of option labels above a target. The
 * selection moves with navigation input, and the strip slides to keep the selected label centred.
 * Open builds one label per option, blocks player input and opens a UIKeyboardNavigation scope.
 * Closing only sets a flag: Update keeps fading the window until its alpha is nearly zero, and
 * FinishClose then restores input, destroys the labels and runs the confirmed option last. The
 * negative execution order makes its Update run before scripts that use the default order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[DefaultExecutionOrder(-1800)]
public sealed class ChoiceAction : MonoBehaviour
{
    [SerializeField] private RectTransform window;
    [SerializeField] private RectTransform actionsRoot;
    [SerializeField] private TMP_Text actionTemplate;
    [SerializeField] private CanvasGroup windowGroup;
    [SerializeField, Min(0f)] private float spacing = 24f;
    [SerializeField, Min(0f)] private float animationDuration = 0.2f;
    [SerializeField] private Color selectedColor = new(1f, .86f, .48f);
    [SerializeField] private Color availableColor = Color.white;
    [SerializeField] private Color unavailableColor = new(.45f, .45f, .45f);
    [SerializeField, Min(0f)] private float headGap = 16f;
    [SerializeField, Min(0f)] private float fallbackHeadHeight = 2f;
    /// <summary>
    /// options and views are parallel lists; index i of one matches index i of the other, from the
    /// build loop in Open until ClearViews empties both.
    /// </summary>
    private readonly List<ChoiceActionOption> options = new();
    private readonly List<TMP_Text> views = new();
    private Object owner;
    private GamePlay.PlayerInputController inputController;
    /// <summary>
    /// The player's blocked state from before opening, put back in FinishClose instead of always
    /// unblocking.
    /// </summary>
    private bool inputWasBlocked;
    private bool closing;
    /// <summary>
    /// Input is ignored on the frame the popup opens, so the press that opened it cannot also move
    /// or confirm.
    /// </summary>
    private int openedFrame;
    private float nextRepeatTime;
    private Vector2Int heldDirection;
    private float targetOffset;
    /// <summary>
    /// The confirmed option's Invoke, held until the fade-out finishes. Close(source), owner loss
    /// and OnDisable clear it, so in those cases nothing runs.
    /// </summary>
    private System.Action pendingAction;
    private Transform followTarget;
    private Collider2D targetCollider;
    private Canvas parentCanvas;

    public static ChoiceAction I { get; private set; }
    public bool IsOpen { get; private set; }
    public int SelectedIndex { get; private set; }

    private void Awake()
    {
        I = this;
        parentCanvas = GetComponentInParent<Canvas>().rootCanvas;
        actionTemplate.gameObject.SetActive(false);
        windowGroup.alpha = 0f;
        windowGroup.interactable = false;
        windowGroup.blocksRaycasts = false;
        window.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns false and changes nothing if the popup is open or still closing, another navigation
    /// scope is open, the component is inactive, or any choice is null.
    /// </summary>
    public bool Open(
        Object source,
        IReadOnlyList<ChoiceActionOption> choices,
        Transform target = null)
    {
        if (IsOpen || closing || source == null || choices == null ||
            choices.Count == 0 || UIKeyboardNavigation.HasOpenScope ||
            !isActiveAndEnabled)
        {
            return false;
        }

        foreach (var choice in choices)
        {
            if (choice == null)
            {
                return false;
            }
        }

        ClearViews();
        owner = source;
        // Without an explicit target, the popup follows the player controller, if there is one.
        followTarget = target != null ? target
            : GamePlay.PlayerInputController.I?.transform;
        targetCollider = followTarget != null
            ? followTarget.GetComponent<Collider2D>() : null;
        options.AddRange(choices);
        SelectedIndex = 0;
        openedFrame = Time.frameCount;
        heldDirection = Vector2Int.zero;
        window.gameObject.SetActive(true);
        windowGroup.alpha = 0f;
        window.localScale = Vector3.one * .9f;
        UpdatePosition();
        float offset = 0f;

        foreach (var option in options)
        {
            var view = Instantiate(actionTemplate, actionsRoot);
            view.name = "Action";
            view.text = option.Label;
            view.gameObject.SetActive(true);
            var rt = view.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0, .5f);
            rt.pivot = new Vector2(0, .5f);
            // Each label is at least as wide as the template, or its text width plus 24 of
            // padding.
            float width = Mathf.Max(
                actionTemplate.rectTransform.sizeDelta.x,
                view.GetPreferredValues(option.Label).x + 24f);
            rt.sizeDelta = new Vector2(width,
                actionTemplate.rectTransform.sizeDelta.y);
            rt.anchoredPosition = new Vector2(offset, 0);
            view.raycastTarget = false;
            views.Add(view);
            // Example: widths 100 and 140 with spacing 24 put the labels at x 0 and 124, and
            // offset ends at 288.
            offset += width + spacing;
        }

        // Subtracting spacing drops the gap after the last label; in the example above the strip
        // is 264 wide.
        actionsRoot.sizeDelta = new Vector2(offset - spacing,
            actionTemplate.rectTransform.sizeDelta.y);
        UpdateOffset();
        // Snaps the strip to its target position so it does not slide in from a stale position on
        // the first frame.
        actionsRoot.anchoredPosition = new Vector2(targetOffset, 0);
        inputController = GamePlay.PlayerInputController.I;
        inputWasBlocked = inputController != null &&
            inputController.IsInputBlocked;
        inputController?.SetBlockInput(true, true);
        IsOpen = true;
        UIKeyboardNavigation.Open(this, window.gameObject, Close);
        return true;
    }

    public void MoveSelection(int direction)
    {
        if (!IsOpen || direction == 0) return;
        // Moves one step at most, because Sign clamps the direction to ±1, and wraps at both ends.
        // With 3 options, index 0 and direction -1: (0 - 1 + 3) % 3 = 2.
        SelectedIndex = (SelectedIndex + System.Math.Sign(direction)
            + options.Count) % options.Count;
        UpdateOffset();
        Core.Infrastructure.Foundation.Singleton<SoundManager>.I.PlaySound(SoundID.Swipe);
    }

    public bool ConfirmSelection()
    {
        // An unavailable option leaves the popup open and returns false.
        if (!IsOpen || !options[SelectedIndex].IsAvailable) return false;
        pendingAction = options[SelectedIndex].Invoke;
        Close();
        return true;
    }

    /// <summary>
    /// Starts the fade-out only; the teardown happens in FinishClose once Update sees the alpha
    /// below 0.005.
    /// </summary>
    public void Close()
    {
        if (!IsOpen) return;
        Core.Infrastructure.Foundation.Singleton<SoundManager>.I.PlaySound(SoundID.UISelect);
        IsOpen = false;
        closing = true;
    }

    /// <summary>
    /// Only the owner that opened the popup can close it this way, and its pending action is
    /// dropped.
    /// </summary>
    public void Close(Object source)
    {
        if (owner != source) return;
        pendingAction = null;
        Close();
    }

    private void Update()
    {
        if (!IsOpen && !closing) return;
        // Unity's null check is also true for a destroyed owner; the popup then closes without
        // running any action.
        if (owner == null)
        {
            pendingAction = null;
            Close();
        }

        if (IsOpen && Time.frameCount > openedFrame
            && Time.timeScale > 0 && UIKeyboardNavigation.IsTopScope(this))
        {
            var pressed = InputS.GetPressedNavigationDirection();
            var held = InputS.GetHeldNavigationDirection();

            if (pressed != Vector2Int.zero)
            {
                // A horizontal input takes priority; a vertical input is negated, so a positive y
                // steps backward.
                MoveSelection(pressed.x != 0 ? pressed.x : -pressed.y);
                // Holding a direction repeats the step after a first delay of 0.35 s and then
                // every 0.12 s. Changing the held direction restarts the 0.35 s delay.
                nextRepeatTime = Time.unscaledTime + .35f;
            }
            else if (held != Vector2Int.zero && held == heldDirection
                     && Time.unscaledTime >= nextRepeatTime)
            {
                MoveSelection(held.x != 0 ? held.x : -held.y);
                nextRepeatTime = Time.unscaledTime + .12f;
            }
            else if (held != heldDirection)
            {
                nextRepeatTime = Time.unscaledTime + .35f;
            }

            heldDirection = held;

            if (InputS.ConsumeConfirmPressed())
            {
                // The primary-action press is also consumed in the same frame as confirm.
                InputS.ConsumePrimaryActionPressed();
                ConfirmSelection();
            }
        }

        // Frame-rate independent smoothing on unscaled time. With a duration of 0.2 and a frame
        // time of 1/60, t = 1 - e^-0.5 ≈ 0.39 of the remaining distance per frame.
        float t = animationDuration <= 0 ? 1
            : 1 - Mathf.Exp(-Time.unscaledDeltaTime * 6 / animationDuration);
        windowGroup.alpha = Mathf.Lerp(windowGroup.alpha, IsOpen ? 1 : 0, t);
        window.localScale = Vector3.Lerp(window.localScale,
            Vector3.one * (IsOpen ? 1 : .9f), t);
        actionsRoot.anchoredPosition = Vector2.Lerp(
            actionsRoot.anchoredPosition, new Vector2(targetOffset, 0), t);

        for (int i = 0; i < views.Count; i++)
        {
            bool available = options[i].IsAvailable;
            views[i].color = Color.Lerp(views[i].color,
                !available ? unavailableColor
                : i == SelectedIndex ? selectedColor : availableColor, t);
            views[i].transform.localScale = Vector3.Lerp(
                views[i].transform.localScale,
                Vector3.one * (i == SelectedIndex ? 1 : .9f), t);
        }

        if (closing && windowGroup.alpha < .005f) FinishClose();
    }

    /// <summary>
    /// Centres the selected label in the strip's parent. A parent 600 wide and a label at 124 with
    /// width 140 give 300 - 124 - 70 = 106.
    /// </summary>
    private void UpdateOffset()
    {
        var view = views[SelectedIndex].rectTransform;
        var parent = (RectTransform)actionsRoot.parent;
        targetOffset = parent.rect.width * .5f - view.anchoredPosition.x
            - view.sizeDelta.x * .5f;
    }

    private void LateUpdate()
    {
        if (IsOpen || closing) UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (followTarget == null) return;
        var camera = Camera.main;
        if (camera == null) return;
        // Uses the top of the target's collider when it has one; otherwise the target's position
        // raised by fallbackHeadHeight.
        var world = followTarget.position + Vector3.up * fallbackHeadHeight;

        if (targetCollider != null)
        {
            world.y = targetCollider.bounds.max.y;
        }

        var screen = camera.WorldToScreenPoint(world);
        // Screen-space overlay canvases need a null camera for the screen-to-local conversion.
        var eventCamera = parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay
            ? null : parentCanvas.worldCamera;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                (RectTransform)window.parent, screen, eventCamera, out var point))
        {
            // Raises the window by half its height plus headGap above the converted point.
            point.y += window.rect.height * .5f + headGap;
            window.localPosition = new Vector3(point.x, point.y,
                window.localPosition.z);
        }
    }

    private void FinishClose()
    {
        closing = false;
        UIKeyboardNavigation.Close(this);
        inputController?.SetBlockInput(inputWasBlocked, true);
        inputController = null;
        windowGroup.alpha = 0;
        window.gameObject.SetActive(false);
        owner = null;
        followTarget = null;
        targetCollider = null;
        ClearViews();
        // The action is taken and cleared after all state is reset, so it can safely reopen the
        // popup.
        var action = pendingAction;
        pendingAction = null;
        action?.Invoke();
    }

    private void ClearViews()
    {
        foreach (var view in views)
        {
            // Deactivated first because Destroy only takes effect at the end of the frame.
            view.gameObject.SetActive(false);
            Destroy(view.gameObject);
        }

        views.Clear();
        options.Clear();
    }

    /// <summary>
    /// Disabling the popup tears it down at once, without running any action, so player input and
    /// the navigation scope are always restored.
    /// </summary>
    private void OnDisable()
    {
        pendingAction = null;

        if (IsOpen || closing)
        {
            IsOpen = false;
            FinishClose();
        }
    }

    private void OnDestroy()
    {
        if (I == this) I = null;
    }
}
