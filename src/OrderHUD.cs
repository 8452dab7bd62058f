/*
 * Shows the current order from OrderSystem.I as a HUD panel of rows. It can also show one external
 * checklist, which a single owner sets with ShowChecklist and removes with HideChecklist. Refresh
 * runs on OrderSystem.Changed and on each checklist call; it merges order objectives and checklist
 * items into one row list, rebuilds the row objects only when their shape changes, and then
 * rewrites their texts. LateUpdate runs on unscaled time: it fades and slides the panel, and when
 * a row becomes complete it waits briefly, plays a sound, then grows a strike line and tints the
 * text. _requirements and requirementAnimations stay index-aligned with that row list.
 */
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OrderHUD : MonoBehaviour
{
    /// <summary>
    /// Row model shared by external checklists and by Refresh, which copies order objectives into
    /// it. IsComplete compares counts, so an item with Required 0 counts as complete at once.
    /// </summary>
    public sealed class ChecklistItem
    {
        public string Title;
        public int Required;
        public int Progress;
        public bool IsComplete => Progress >= Required;
    }

    /// <summary>
    /// Compared by reference. Only the current owner can hide the checklist, and a new owner clears
    /// the existing rows.
    /// </summary>
    object checklistOwner;
    string checklistTitle;
    IReadOnlyList<ChecklistItem> checklist;
    bool checklistBeforeOrderObjectives;
    /// <summary>
    /// Checklist size at the last rebuild. Refresh compares it to decide whether to rebuild.
    /// </summary>
    int displayedChecklistCount;
    [Header("Root")][SerializeField] GameObject panel;
    /// <summary>
    /// Seconds for the panel fade and slide; 0 makes the transition jump straight to its end.
    /// </summary>
    [SerializeField] [Min(0)] float showDuration = 0.3f, hideDuration = 0.2f;
    /// <summary>
    /// Added to the resting anchored position to get the position where the panel sits while
    /// hidden.
    /// </summary>
    [SerializeField] Vector2 hiddenOffset = new Vector2(-24f, -8f);

    RectTransform panelRect;
    TMP_Text header;
    CanvasGroup panelGroup;
    /// <summary>
    /// Resting position, captured in Awake before the hidden offset is applied.
    /// </summary>
    Vector2 panelPosition;
    
    [Header("Order")]
    [SerializeField] TMP_Text title;
    [SerializeField] Image targetIcon;
    [SerializeField] TMP_Text targetAmount;
    [SerializeField] TMP_Text productionChain;

    [Header("Requirements")]
    [SerializeField] TMP_Text requirementsLabel;
    [SerializeField] Transform requirementsRoot;
    [SerializeField] UIScope requirementTemplate;
    /// <summary>
    /// Seconds a newly completed row waits before its sound and strike begin.
    /// </summary>
    [SerializeField][Min(0)] float completionFeedbackDelay = 0.25f;
    /// <summary>
    /// Seconds for the strike to grow from 0 to full width; 0 snaps it.
    /// </summary>
    [SerializeField][Min(0)] float completionDuration = 0.28f;

    readonly List<UIScope> _requirements = new();
    readonly List<RequirementAnimation> requirementAnimations = new();
    /// <summary>
    /// Reset to null by ClearRequirements, so the next Refresh always rebuilds.
    /// </summary>
    ActiveOrder displayedOrder;
    bool subscribed, visible, panelAnimating;
    float panelElapsed, panelStartAlpha;
    Vector2 panelStartPosition;
    /// <summary>
    /// Set by every Refresh so the next LateUpdate forces a layout pass and re-measures every
    /// strike line.
    /// </summary>
    bool strikeGeometryDirty;

    /// <summary>
    /// The list is kept by reference, so later changes to it appear on the next Refresh. Calling
    /// again with the same owner keeps the existing rows and their animation state unless the row
    /// count changes.
    /// </summary>
    public void ShowChecklist(object owner, string heading, IReadOnlyList<ChecklistItem> items,
        bool beforeOrderObjectives = false)
    {
        if (checklistOwner != owner) ClearRequirements();
        checklistOwner = owner;
        checklistTitle = heading;
        checklist = items;
        checklistBeforeOrderObjectives = beforeOrderObjectives;
        Refresh();
    }

    public void HideChecklist(object owner)
    {
        if (checklistOwner != owner) return;
        checklistOwner = null;
        checklist = null;
        checklistBeforeOrderObjectives = false;
        Refresh();
    }

    /// <summary>
    /// The optional header is a sibling named "Header" under the title's parent. The panel starts
    /// transparent, non-interactive and offset. The template is deactivated so it never shows as a
    /// row itself.
    /// </summary>
    void Awake()
    {
        panelRect = (RectTransform)panel.transform;
        header = title.transform.parent.Find("Header")?.GetComponent<TMP_Text>();
        panelPosition = panelRect.anchoredPosition;
        panelGroup = panel.GetComponent<CanvasGroup>();
        if (panelGroup == null) panelGroup = panel.AddComponent<CanvasGroup>();
        panelGroup.alpha = 0f;
        panelGroup.interactable = false;
        panelGroup.blocksRaycasts = false;
        panelRect.anchoredPosition = panelPosition + hiddenOffset;
        requirementTemplate.gameObject.SetActive(false);
    }
    /// <summary>
    /// OnEnable subscribes. Start retries in case OrderSystem.I was still null during OnEnable.
    /// </summary>
    void OnEnable() => Subscribe();
    void Start()
    {
        if (!subscribed) Subscribe();
    }

    /// <summary>
    /// Leaves subscribed false when no OrderSystem exists so a later call can retry. Refreshes at
    /// once to show the current state.
    /// </summary>
    void Subscribe()
    {
        if (OrderSystem.I == null) return;
        OrderSystem.I.Changed += Refresh;
        subscribed = true;
        Refresh();
    }

    /// <summary>
    /// Snaps the panel to its hidden state without animating, so the next show starts from hidden.
    /// </summary>
    void OnDisable()
    {
        if (subscribed && OrderSystem.I != null) OrderSystem.I.Changed -= Refresh;
        subscribed = false;
        panelAnimating = false;
        visible = false;
        panelGroup.alpha = 0f;
        panelRect.anchoredPosition = panelPosition + hiddenOffset;
        panel.SetActive(false);
    }

    void Refresh()
    {
        ActiveOrder order = OrderSystem.I != null ? OrderSystem.I.CurrentOrder : null;
        var rows = new List<ChecklistItem>();
        // Stays -1 unless AddChecklistRows inserts a bold heading row.
        int headingIndex = -1;
        if (checklist != null && checklistBeforeOrderObjectives)
            AddChecklistRows(rows, ref headingIndex);
        if (order != null)
        {
            foreach (var objective in order.Objectives)
                rows.Add(new ChecklistItem {
                    Title = objective.Title,
                    Progress = objective.Progress,
                    Required = objective.Required
                });
        }
        if (checklist != null && !checklistBeforeOrderObjectives)
            AddChecklistRows(rows, ref headingIndex);

        // A checklist with zero items still keeps the panel visible, because only a null checklist
        // counts as absent.
        if (order == null && checklist == null) { SetVisible(false); return; }
        // The order title wins over the checklist heading when both exist.
        title.text = order != null ? order.Order.Title : checklistTitle;
        if (header != null) header.text = order != null ? "ЗАКАЗ: " : "ЗАДАНИЕ: ";
        if (targetIcon != null) targetIcon.gameObject.SetActive(false);
        if (targetAmount != null) targetAmount.gameObject.SetActive(false);
        if (productionChain != null) productionChain.gameObject.SetActive(false);
        if (requirementsLabel != null) requirementsLabel.gameObject.SetActive(false);
        // Rebuild rule, for example: the same order with 3 objectives and a 2-item checklist gives
        // 5 rows; a third checklist item makes 6 rows, which no longer matches and triggers a
        // rebuild. A rebuild creates fresh animation state, so rows that are already complete go
        // through the delay, sound and strike again.
        if (displayedOrder != order || _requirements.Count != rows.Count ||
            displayedChecklistCount != (checklist?.Count ?? 0))
        {
            ClearRequirements();
            foreach (var requirement in rows)
            {
                var row = Instantiate(requirementTemplate, requirementsRoot);
                row.gameObject.SetActive(true);
                row.Image("Icon").gameObject.SetActive(false);
                row.Get("Completed").SetActive(false);
                var strike = (RectTransform)row.Get("CrossedOut").transform;
                var initialScale = strike.localScale;
                // A left pivot makes the x-scale grow from the left edge. Collapsing the anchors
                // lets SetSizeWithCurrentAnchors set an absolute width. initialScale is kept as
                // the full-width scale.
                strike.pivot = new Vector2(0f, strike.pivot.y);
                strike.anchorMax = strike.anchorMin;
                strike.localScale = new Vector3(0f, initialScale.y, initialScale.z);
                strike.gameObject.SetActive(false);
                var label = row.Text("NameText");
                var amount = row.Text("Amount");
                // The original colours are stored so completion can lerp toward the ink colour and
                // back.
                requirementAnimations.Add(new RequirementAnimation {
                    line = strike,
                    scale = initialScale,
                    label = label,
                    amount = amount,
                    labelColor = label.color,
                    amountColor = amount.color
                });
                _requirements.Add(row);
            }
            displayedOrder = order;
            displayedChecklistCount = checklist?.Count ?? 0;
        }
        for (int i = 0; i < rows.Count; i++)
        {
            var requirement = rows[i];
            var label = _requirements[i].Text("NameText");
            var amount = _requirements[i].Text("Amount");
            label.richText = true;

            string rowTitle = requirement.Title ?? "";
            // The heading row is bold and has no count.
            label.text = (i == headingIndex) ? $"<b>{rowTitle}</b>" : rowTitle;
            amount.text = (i == headingIndex) ? string.Empty : $"{requirement.Progress}/{requirement.Required}";
            _requirements[i].Get("Completed").SetActive(false); 
            var animation = requirementAnimations[i];
            // If a row becomes incomplete again, complete is cleared and LateUpdate retracts the
            // strike. A row that has just become complete starts its delay. Rows that are already
            // pending or complete are left alone, so the sound is not restarted.
            if (!requirement.IsComplete)
            {
                animation.complete = false;
                animation.completionPending = false;
            }
            else if (!animation.complete && !animation.completionPending)
            {
                animation.completionPending = true;
                animation.completionDelayRemaining = completionFeedbackDelay;
            }
        }

        SetVisible(true);
        strikeGeometryDirty = true;
    }

    /// <summary>
    /// Adds a heading row only while an order is also shown and the title isn't blank; otherwise
    /// the heading is already the panel title. The heading has Progress 0 and Required 1, so it is
    /// never struck through.
    /// </summary>
    void AddChecklistRows(List<ChecklistItem> rows, ref int headingIndex)
    {
        if (OrderSystem.I?.CurrentOrder != null && !string.IsNullOrWhiteSpace(checklistTitle))
        {
            headingIndex = rows.Count;
            rows.Add(new ChecklistItem { Title = checklistTitle, Required = 1 });
        }
        rows.AddRange(checklist);
    }

    /// <summary>
    /// If the panel is already in the requested state and is hidden and not animating, it is
    /// deactivated and its rows are cleared. Otherwise a transition starts from the current alpha
    /// and position, so reversing mid-animation continues smoothly. The panel is activated at once
    /// when showing; deactivation waits until the hide animation ends in LateUpdate.
    /// </summary>
    void SetVisible(bool value)
    {
        if (visible == value)
        {
            if (!value && !panelAnimating)
            {
                panel.SetActive(false);
                ClearRequirements();
            }
            return;
        }
        visible = value;
        panelStartAlpha = panelGroup.alpha;
        panelStartPosition = panelRect.anchoredPosition;
        panelElapsed = 0f;
        panelAnimating = true;
        if (value) panel.SetActive(true);
    }

    void LateUpdate()
    {
        if (panelAnimating)
        {
            // Unscaled time keeps the animations running while Time.timeScale is 0.
            panelElapsed += Time.unscaledDeltaTime;
            float duration = visible ? showDuration : hideDuration;
            // Example: showDuration 0.3 and 0.15 s elapsed give t 0.5; SmoothStep(0.5) is 0.5, so
            // alpha is halfway from its start value to 1.
            float t = duration > 0f ? Mathf.Clamp01(panelElapsed / duration) : 1f;
            float eased = Mathf.SmoothStep(0f, 1f, t);
            panelGroup.alpha = Mathf.Lerp(panelStartAlpha, visible ? 1f : 0f, eased);
            panelRect.anchoredPosition = Vector2.Lerp(panelStartPosition, visible ? panelPosition : panelPosition + hiddenOffset, eased);
            if (t >= 1f)
            {
                panelAnimating = false;
                if (!visible) { panel.SetActive(false); ClearRequirements(); }
            }
        }
        var checkedInk = new Color(0.73f, 0.53f, 0.27f);
        // Forces layout before text rects and bounds are measured for the strike lines.
        if (strikeGeometryDirty) Canvas.ForceUpdateCanvases();
        foreach (var animation in requirementAnimations)
        {
            // Geometry is recomputed after a Refresh or whenever either text rect has changed
            // size.
            if (strikeGeometryDirty || animation.labelSize != animation.label.rectTransform.rect.size ||
                animation.amountSize != animation.amount.rectTransform.rect.size)
                UpdateStrikeGeometry(animation);
            if (animation.completionPending)
            {
                animation.completionDelayRemaining -= Time.unscaledDeltaTime;
                if (animation.completionDelayRemaining <= 0f)
                {
                    animation.completionPending = false;
                    animation.complete = true;
                    Singleton<SoundManager>.I.PlaySound(SoundID.PencilScribble, 1.5f);
                }
            }
            // Example: with a duration of 0.28 and a 0.014 s frame, progress moves 0.05 per frame,
            // reaching full in about 20 frames. It moves back toward 0 when complete is false.
            animation.progress = completionDuration > 0f
                ? Mathf.MoveTowards(animation.progress, animation.complete ? 1f : 0f, Time.unscaledDeltaTime / completionDuration)
                : (animation.complete ? 1f : 0f);
            float eased = Mathf.SmoothStep(0f, 1f, animation.progress);
            animation.line.gameObject.SetActive(animation.progress > 0f);
            animation.line.localScale = new Vector3(animation.scale.x * eased, animation.scale.y, animation.scale.z);
            animation.label.color = Color.Lerp(animation.labelColor, checkedInk, eased);
            animation.amount.color = Color.Lerp(animation.amountColor, checkedInk, eased);
        }
        strikeGeometryDirty = false;
    }

    /// <summary>
    /// Spans the line from the left edge of the label text to the right edge of the amount text, at
    /// the label's vertical centre, in the line parent's space. The width is divided by the stored
    /// full x-scale, so scaling by that factor covers the span exactly; the Max calls guard against
    /// a negative span and a zero scale. The cached sizes are used for change detection.
    /// </summary>
    static void UpdateStrikeGeometry(RequirementAnimation row)
    {
        row.label.ForceMeshUpdate();
        row.amount.ForceMeshUpdate();
        var labelBounds = row.label.textBounds;
        var amountBounds = row.amount.textBounds;
        var labelStart = row.label.transform.TransformPoint(new Vector3(labelBounds.min.x, labelBounds.center.y, 0f));
        var amountEnd = row.amount.transform.TransformPoint(new Vector3(amountBounds.max.x, amountBounds.center.y, 0f));
        var parent = row.line.parent;
        var localStart = parent.InverseTransformPoint(labelStart);
        var localEnd = parent.InverseTransformPoint(amountEnd);
        row.line.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(0f, localEnd.x - localStart.x) / Mathf.Max(0.001f, row.scale.x));
        row.line.localPosition = new Vector3(localStart.x, localStart.y, row.line.localPosition.z);
        row.labelSize = row.label.rectTransform.rect.size;
        row.amountSize = row.amount.rectTransform.rect.size;
    }

    /// <summary>
    /// Skips rows that were already destroyed, and empties both parallel lists together so their
    /// indices stay aligned.
    /// </summary>
    void ClearRequirements()
    {
        foreach (var row in _requirements) if (row != null) Destroy(row.gameObject);
        _requirements.Clear();
        requirementAnimations.Clear();
        displayedOrder = null;
    }

    /// <summary>
    /// Per-row state: complete is the target, progress runs from 0 to 1 toward it, and
    /// completionPending covers the delay before complete is set.
    /// </summary>
    sealed class RequirementAnimation
    {
        public RectTransform line;
        public Vector3 scale;
        public TMP_Text label;
        public TMP_Text amount;
        public Color labelColor;
        public Color amountColor;
        public bool complete;
        public bool completionPending;
        public float completionDelayRemaining;
        public float progress;
        public Vector2 labelSize;
        public Vector2 amountSize;
    }
}
