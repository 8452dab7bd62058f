/*
 * Runs the oven smelting minigame and acts as the oven's client for the shared craft window. Open
 * either hands an idle oven to CraftUI for recipe choice or, for an oven that is already busy,
 * opens the minigame straight away; OnCraftStarted also opens it once a craft has begun. After a
 * fresh press of the primary action, Update samples input each frame, feeds it into
 * OvenMinigameState, redraws the bars and status, and plays feedback on new pumps and new
 * mistakes. When the state reports completion, results are shown after a short real-time delay and
 * then oven.CompleteSmelting receives the quality score. ResetSession is the shared teardown: it
 * clears all session fields, hides the window and unblocks player input.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public sealed class OvenUI : Singleton<OvenUI>, ICraftUIClient
{
    private static readonly Color TextColor = Color.white;
    /// <summary>
    /// Status colours: Ready marks the working zone, Cold marks the cold zone and an extinguished
    /// fire, and Hot marks overheating, air lock and a full storage.
    /// </summary>
    private static readonly Color ReadyColor = new(0.35f, 0.85f, 0.35f, 1f);
    private static readonly Color ColdColor = new(0.35f, 0.65f, 1f, 1f);
    private static readonly Color HotColor = new(1f, 0.25f, 0.12f, 1f);
    /// <summary>
    /// Returned by Recipes while no oven is bound, so callers get an empty list instead of null.
    /// </summary>
    private static readonly IReadOnlyList<CraftRecipe> NoRecipes = new List<CraftRecipe>();
    /// <summary>
    /// Scales the random panel offset in ShakePanel on top of mistakeShakeStrength, so a strength
    /// of 12 gives offsets of up to 24 units.
    /// </summary>
    private const float ScreenShakeStrengthMultiplier = 2f;

    [Header("Oven Minigame")]
    [SerializeField] private GameObject smeltingWindow;
    [SerializeField] private RectTransform smeltingPanel;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private TMP_Text progressText;
    [FormerlySerializedAs("qualityText")]
    [SerializeField] private TMP_Text airText;
    [SerializeField] private TMP_Text mistakeText;
    [SerializeField] private Image heatFill;
    [SerializeField] private RectTransform safeZone;
    [SerializeField] private RectTransform leftBoundary;
    [SerializeField] private RectTransform rightBoundary;
    [SerializeField] private Image progressFill;
    [FormerlySerializedAs("qualityFill")]
    [SerializeField] private Image airFill;
    [SerializeField] private Button pumpButton;

    [Header("Feedback")]
    [SerializeField, Min(0f)] private float mistakeShakeStrength = 12f;
    [SerializeField, Min(0.01f)] private float mistakeShakeDuration = 0.2f;
    [SerializeField, Min(1f)] private float pumpPulseScale = 1.08f;
    [SerializeField, Min(0.01f)] private float pumpPulseDuration = 0.14f;
    /// <summary>
    /// Real-time seconds that the final status stays on screen before results appear or the window
    /// closes.
    /// </summary>
    [SerializeField, Min(0f)] private float completionDelay = 0.65f;

    /// <summary>
    /// True only while oven.TryStart runs, so OnCraftUIClosed keeps the oven bound if the craft
    /// window closes during that call.
    /// </summary>
    private bool isStartingRecipe;

    private Oven oven;
    private Item resultItem;
    private OvenMinigameState state;
    private bool isWaitingForStart;
    /// <summary>
    /// Once set, Update stops sampling input and RefreshView stops changing the status text, which
    /// keeps the completion message on screen.
    /// </summary>
    private bool isCompleting;
    /// <summary>
    /// Set when the minigame opens, so a key still held from confirming the recipe neither starts
    /// nor pumps until it has been released once.
    /// </summary>
    private bool waitForInteractionKeyRelease;
    /// <summary>
    /// Set and cleared only by pointer events on the pump button; Update combines it with keyboard
    /// input.
    /// </summary>
    private bool screenPumpHeld;
    /// <summary>
    /// Baseline that RestorePanelTransform returns the panel to after a pulse or a shake.
    /// </summary>
    private Vector2 panelStartPosition;
    private Vector3 panelStartScale;
    private Coroutine feedbackCoroutine;
    private GameObject startOverlay;

    public IReadOnlyList<CraftRecipe> Recipes => oven != null
        ? oven.Recipes
        : NoRecipes;

    public string WindowTitle => "ПЛАВИЛЬНАЯ ПЕЧЬ";

    public string WindowSubtitle => "Выберите рецепт и загрузите ресурсы из хранилища";

    public string ReadyStatusText => "После запуска нажмите E, затем удерживайте жар в зелёной зоне";

    public string StartButtonText => "НАЧАТЬ ПЛАВКУ";

    /// <summary>
    /// All three conditions must hold; ResetSession nulls both state and oven, so after a reset
    /// this is false.
    /// </summary>
    public bool IsSmelting => state != null
        && oven != null
        && oven.IsBusy;
    public OvenMinigameState State => state;

    private void Start()
    {
        // Runs before anything can animate, so the baseline is the panel's authored position and
        // scale.
        CacheFeedbackDefaults();
        startOverlay = MinigameStartOverlay.Create(smeltingPanel, titleText);

        if (smeltingWindow != null)
            smeltingWindow.SetActive(false);

        ConfigureHoldButton();
    }

    private void Update()
    {
        if (!IsSmelting || isCompleting)
            return;

        // Held state is sampled once per frame and drives both the start gate and continuous
        // pumping, so one key press can start smelting and pump. Confirm pumps too, as the pump
        // button's label shows; the Confirm that started the craft is held back by the release
        // gate below.
        bool interactionHeld = InputS.IsPrimaryActionHeld() || InputS.IsConfirmInputActive();

        if (isWaitingForStart)
        {
            if (waitForInteractionKeyRelease)
            {
                if (!interactionHeld)
                    waitForInteractionKeyRelease = false;

                return;
            }

            // Starting needs a new press edge after the release, not just a held key.
            if (InputS.WasPrimaryActionPressed())
                BeginSmelting();

            return;
        }

        // Clears the gate as soon as the key is up, so the next press pumps.
        if (waitForInteractionKeyRelease && !interactionHeld)
            waitForInteractionKeyRelease = false;

        bool keyboardPumpHeld = !waitForInteractionKeyRelease && interactionHeld;
        // Taken before Advance so the changes it causes can be detected; if MistakeCount goes from
        // 2 to 3, one shake plays.
        int previousMistakes = state.MistakeCount;
        bool previousPumping = state.IsPumping;

        state.SetPumping(keyboardPumpHeld || screenPumpHeld);
        // Unscaled time keeps the minigame running even when the time scale is zero.
        state.Advance(Time.unscaledDeltaTime);

        // Sound and pulse play only on the frame pumping begins, not on every held frame.
        if (!previousPumping && state.IsPumping)
        {
            PlaySound(SoundID.OvenPump);
            PlayPumpFeedback();
        }

        if (state.MistakeCount > previousMistakes)
            PlayMistakeFeedback();

        RefreshView();

        // Checked after RefreshView so the final frame's bars are drawn before completion freezes
        // the status.
        if (state.IsComplete)
            CompleteSmelting();
    }

    protected override void OnDestroy()
    {
        // Closes the craft window for this client first, then ResetSession releases the player
        // input block.
        if (CraftUI.I != null)
            CraftUI.I.Close(this);

        ResetSession();
        base.OnDestroy();
    }

    /// <summary>
    /// Returns true when a window is now showing for target. For a busy oven, a running minigame is
    /// reused only if it belongs to that same oven; otherwise the session is rebound and the
    /// minigame reopens on the oven's active recipe. For an idle oven, the craft window must exist
    /// and no smelt may be running, and the oven is unbound again if CraftUI refuses to open.
    /// </summary>
    public bool Open(Oven target)
    {
        if (target == null)
            return false;

        if (target.IsBusy)
        {
            if (IsSmelting)
                return oven == target;

            if (oven != null)
                ResetSession();

            oven = target;
            return OpenMinigame(target.ActiveRecipe);
        }

        if (CraftUI.I == null || IsSmelting)
            return false;

        if (oven != null)
            ResetSession();

        oven = target;

        if (CraftUI.I.Open(this))
            return true;

        oven = null;
        return false;
    }

    public void Close()
    {
        Close(null);
    }

    /// <summary>
    /// A null target closes whatever is open. If the craft window is open for this client, only
    /// that window is closed here. Otherwise ResetSession ends any running minigame without calling
    /// oven.CompleteSmelting.
    /// </summary>
    public void Close(Oven target)
    {
        if (target != null && oven != target)
            return;

        if (CraftUI.I != null && CraftUI.I.IsOpenFor(this))
        {
            CraftUI.I.Close(this);
            return;
        }

        ResetSession();
    }

    public bool CanStart(CraftRecipe recipe)
    {
        return oven != null && oven.CanStart(recipe);
    }

    public bool TryStart(CraftRecipe recipe)
    {
        if (oven == null)
            return false;

        isStartingRecipe = true;

        // The finally clears the flag even if oven.TryStart throws.
        try
        {
            return oven.TryStart(recipe);
        }
        finally
        {
            isStartingRecipe = false;
        }
    }

    public void OnCraftStarted(CraftRecipe recipe)
    {
        OpenMinigame(recipe);
    }

    /// <summary>
    /// Keeps the oven bound while a minigame runs or a start is in progress; otherwise the binding
    /// is dropped.
    /// </summary>
    public void OnCraftUIClosed()
    {
        if (!IsSmelting && !isStartingRecipe)
            oven = null;
    }

    /// <summary>
    /// Fails unless the oven is bound and busy and the window exists.
    /// </summary>
    private bool OpenMinigame(CraftRecipe recipe)
    {
        if (oven == null || !oven.IsBusy || smeltingWindow == null)
            return false;

        // Prefers the recipe that was passed in, then the oven's active recipe; with neither,
        // resultItem is null and the title uses the generic fallback name.
        resultItem = recipe != null ? recipe.Result : oven.ActiveRecipe != null ? oven.ActiveRecipe.Result : null;
        // A new state is created on every open, so reopening a busy oven restarts the minigame
        // from zero.
        state = new OvenMinigameState(oven.MinigameSettings);
        isWaitingForStart = true;
        isCompleting = false;
        waitForInteractionKeyRelease = true;
        screenPumpHeld = false;

        CacheFeedbackDefaults();
        RestorePanelTransform();

        smeltingWindow.SetActive(true);

        string resultName = resultItem != null ? resultItem.Title : "МЕТАЛЛ";
        titleText.text = "ПЛАВКА: " + resultName;

        if (pumpButton != null)
            pumpButton.interactable = true;

        // The boundary markers stay hidden; only the safe zone shows the working range.
        if (leftBoundary != null)
            leftBoundary.gameObject.SetActive(false);

        if (rightBoundary != null)
            rightBoundary.gameObject.SetActive(false);

        if (safeZone != null && safeZone.TryGetComponent(out Image safeZoneImage))
            safeZoneImage.color = new Color(0.2f, 0.85f, 0.28f, 0.38f);

        if (airFill != null)
            airFill.color = new Color(0.28f, 0.7f, 1f, 1f);

        RefreshView();

        statusText.text = "Нажмите E или Space, чтобы начать плавку";
        statusText.color = TextColor;
        // The overlay stays up until BeginSmelting hides it.
        MinigameStartOverlay.SetVisible(startOverlay, true);

        SetPlayerInputBlocked(true);
        UIKeyboardNavigation.Open(this, smeltingWindow, IgnoreCancel, pumpButton, false);

        return true;
    }

    private void BeginSmelting()
    {
        // Guards against a second start call or a call after a reset.
        if (!IsSmelting || !isWaitingForStart)
            return;

        isWaitingForStart = false;
        waitForInteractionKeyRelease = false;
        MinigameStartOverlay.SetVisible(startOverlay, false);
        RefreshView();
    }

    private void BeginScreenPump(BaseEventData eventData)
    {
        // Pointer presses before the start or during completion are ignored.
        if (!IsSmelting || isWaitingForStart || isCompleting)
            return;

        screenPumpHeld = true;
    }

    private void EndScreenPump(BaseEventData eventData)
    {
        // Bound to both PointerUp and PointerExit, so dragging off the button also stops pumping.
        screenPumpHeld = false;
    }

    private void CompleteSmelting()
    {
        if (isCompleting)
            return;

        isCompleting = true;

        if (pumpButton != null)
            pumpButton.interactable = false;

        // Needs room in storage for one result item. Without room, the message is shown and the
        // window closes after the delay, and oven.CompleteSmelting is not called on this path.
        if (oven == null || Storage.I == null || !Storage.I.CanAdd(resultItem, 1))
        {
            statusText.text = "В хранилище нет места для результата";
            statusText.color = HotColor;
            StartCoroutine(CloseAfterCompletion());
            return;
        }

        statusText.text = "МЕТАЛЛ РАСПЛАВЛЕН!";
        statusText.color = TextColor;
        PlayPumpFeedback();

        // The four counters are listed in a fixed order for the result window.
        List<MinigameResultStat> stats = new List<MinigameResultStat>();
        stats.Add(new MinigameResultStat("Всего сбоев", state.MistakeCount.ToString()));
        stats.Add(new MinigameResultStat("Перегревы", state.OverheatCount.ToString()));
        stats.Add(new MinigameResultStat("Воздух закончился", state.ExhaustionCount.ToString()));
        stats.Add(new MinigameResultStat("Затухания", state.ExtinguishCount.ToString()));

        MinigameResultData resultData = new MinigameResultData(ForgeMinigameType.Oven, resultItem, state.QualityScore, stats);
        // The score is captured now because ResetSession later nulls state.
        StartCoroutine(ShowResultsAfterCompletion(resultData, state.QualityScore));
    }

    private void RefreshView()
    {
        if (state == null)
            return;

        // Bars update even while completing; only the status text is frozen after this point.
        SetHorizontalFill(heatFill, state.Heat);
        SetHorizontalFill(progressFill, state.ProgressNormalized);
        SetHorizontalFill(airFill, state.Air);
        SetHorizontalRange(safeZone, state.WorkingHeatMinimum, state.WorkingHeatMaximum);

        progressText.text = $"ПЛАВКА  {state.Progress:0.0}/{state.Settings.Duration:0.0} СЕК";
        airText.text = $"ВОЗДУХ  {state.Air * 100f:0}%";
        mistakeText.text = $"СБОИ  {state.MistakeCount}";

        if (isCompleting)
            return;

        // Air lock outranks extinguishing, which outranks the heat zone.
        if (state.IsAirLocked)
        {
            statusText.text = "МЕХИ НАПОЛНЯЮТСЯ — подача включится автоматически";
            statusText.color = HotColor;
        }
        else if (state.IsExtinguished)
        {
            statusText.text = "ОГОНЬ ПОГАС — зажмите мехи для розжига";
            statusText.color = ColdColor;
        }
        else switch (state.Zone)
        {
            case OvenHeatZone.Cold:
                // Reaching the working zone once turns a cold reading into a cooling warning.
                // Before that, the text shows heating while pumping, then "still rising" while
                // inertia is above 0.05, and otherwise a prompt to hold the button.
                statusText.text = state.HasReachedWorkingZone
                    ? "ОСТЫВАНИЕ — верните жар в зелёную зону"
                    : state.IsPumping
                        ? "РАЗОГРЕВ — держите кнопку"
                        : state.HeatInertia > 0.05f ? "ЖАР ЕЩЁ РАСТЁТ" : "ЗАЖМИТЕ КНОПКУ ДЛЯ РАЗОГРЕВА";
                statusText.color = ColdColor;
                break;

            case OvenHeatZone.Hot:
                statusText.text = "ПЕРЕГРЕВ — ждите, пока жар спадёт!";
                statusText.color = HotColor;
                break;

            default:
                statusText.text = "РАБОЧАЯ ТЕМПЕРАТУРА — удерживайте жар";
                statusText.color = ReadyColor;
                break;
        }
    }

    private void PlayPumpFeedback()
    {
        StartFeedback(PulsePanel());
    }

    private void PlayMistakeFeedback()
    {
        GamepadVibration.PlayMinigameShake(Mathf.Clamp01(mistakeShakeStrength / 15f), mistakeShakeDuration);
        StartFeedback(ShakePanel());
    }

    /// <summary>
    /// Only one animation runs at a time. Stopping the old one and restoring the baseline keeps an
    /// interrupted pulse from leaving the panel scaled up.
    /// </summary>
    private void StartFeedback(IEnumerator routine)
    {
        if (feedbackCoroutine != null)
            StopCoroutine(feedbackCoroutine);

        RestorePanelTransform();
        feedbackCoroutine = StartCoroutine(routine);
    }

    private IEnumerator PulsePanel()
    {
        float duration = Mathf.Max(0.01f, pumpPulseDuration);

        for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
        {
            // A half sine wave. With a duration of 0.14 s, the scale peaks at pumpPulseScale
            // (1.08) at 0.07 s and returns to 1.
            float wave = Mathf.Sin(elapsed / duration * Mathf.PI);
            smeltingPanel.localScale = panelStartScale * Mathf.Lerp(1f, pumpPulseScale, wave);
            yield return null;
        }

        smeltingPanel.localScale = panelStartScale;
        feedbackCoroutine = null;
    }

    private IEnumerator ShakePanel()
    {
        float duration = Mathf.Max(0.01f, mistakeShakeDuration);

        for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
        {
            // Decays linearly. At the start the offset reaches 12 × 2 = 24 units; halfway through
            // it reaches 12.
            float strength = mistakeShakeStrength * (1f - elapsed / duration);
            smeltingPanel.anchoredPosition = panelStartPosition
                + Random.insideUnitCircle * strength * ScreenShakeStrengthMultiplier;

            yield return null;
        }

        smeltingPanel.anchoredPosition = panelStartPosition;
        feedbackCoroutine = null;
    }

    private IEnumerator CloseAfterCompletion()
    {
        yield return new WaitForSecondsRealtime(completionDelay);
        ResetSession();
    }

    private IEnumerator ShowResultsAfterCompletion(MinigameResultData resultData, float qualityScore)
    {
        yield return new WaitForSecondsRealtime(completionDelay);

        // The minigame window is closed before the result window shows. Finalizing happens when
        // the result window calls back, or at once if there is no result window.
        UIKeyboardNavigation.Close(this);
        smeltingWindow.SetActive(false);

        if (MinigameResultWindow.I != null)
        {
            MinigameResultWindow.I.Show(resultData, () =>
            {
                FinalizeSmelting(qualityScore);
            });
        }
        else
        {
            // Если окна результатов нет, сразу завершаем плавку
            FinalizeSmelting(qualityScore);
        }
    }

    private void FinalizeSmelting(float qualityScore)
    {
        // Completes only if the oven is still bound and busy.
        if (oven != null && oven.IsBusy)
            oven.CompleteSmelting(qualityScore);

        ResetSession();
    }

    private void ResetSession()
    {
        // Also cancels any pending completion coroutine, so a reset during completionDelay drops
        // the result.
        StopAllCoroutines();
        feedbackCoroutine = null;

        UIKeyboardNavigation.Close(this);
        RestorePanelTransform();

        if (smeltingWindow != null)
            smeltingWindow.SetActive(false);

        MinigameStartOverlay.SetVisible(startOverlay, false);

        oven = null;
        resultItem = null;
        state = null;
        isWaitingForStart = false;
        isCompleting = false;
        waitForInteractionKeyRelease = false;
        screenPumpHeld = false;

        SetPlayerInputBlocked(false);
    }

    private void OnDisable()
    {
        // Clears the pointer hold, which covers the case where no PointerUp arrives after the
        // object is disabled.
        screenPumpHeld = false;
    }

    private void ConfigureHoldButton()
    {
        if (pumpButton == null)
            return;

        // The label is found even while inactive, and it gets an input prompt naming the Confirm
        // bindings.
        TMP_Text label = pumpButton.GetComponentInChildren<TMP_Text>(true);

        if (label != null)
        {
            InputPromptText prompt = label.GetComponent<InputPromptText>();

            if (prompt == null)
                prompt = label.gameObject.AddComponent<InputPromptText>();

            prompt.SetText("ЗАЖАТЬ МЕХИ  {input:Confirm} / {input:Confirm_Info}");
        }

        EventTrigger trigger = pumpButton.GetComponent<EventTrigger>();

        if (trigger == null)
            trigger = pumpButton.gameObject.AddComponent<EventTrigger>();

        trigger.triggers ??= new List<EventTrigger.Entry>();
        // Cleared first so the button has only the three pump entries added below.
        trigger.triggers.Clear();

        AddTrigger(trigger, EventTriggerType.PointerDown, BeginScreenPump);
        AddTrigger(trigger, EventTriggerType.PointerUp, EndScreenPump);
        AddTrigger(trigger, EventTriggerType.PointerExit, EndScreenPump);
    }

    private static void AddTrigger(
        EventTrigger trigger,
        EventTriggerType type,
        UnityEngine.Events.UnityAction<BaseEventData> callback)
    {
        EventTrigger.Entry entry = new()
        {
            eventID = type
        };

        entry.callback.AddListener(callback);
        trigger.triggers.Add(entry);
    }

    private void CacheFeedbackDefaults()
    {
        if (smeltingPanel == null)
            return;

        panelStartPosition = smeltingPanel.anchoredPosition;
        panelStartScale = smeltingPanel.localScale;
    }

    private void RestorePanelTransform()
    {
        if (smeltingPanel == null)
            return;

        smeltingPanel.anchoredPosition = panelStartPosition;
        smeltingPanel.localScale = panelStartScale;
    }

    /// <summary>
    /// Stretches the image from the left edge to amount, so 0.4 sets anchorMax.x to 0.4. The image
    /// is hidden at 0.001 or below so no sliver remains.
    /// </summary>
    private static void SetHorizontalFill(Image fill, float amount)
    {
        if (fill == null)
            return;

        RectTransform rect = fill.rectTransform;
        fill.enabled = amount > 0.001f;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = new Vector2(Mathf.Clamp01(amount), 1f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Spans the minimum to maximum width, for example 0.45 to 0.7, with both ends clamped to 0..1.
    /// </summary>
    private static void SetHorizontalRange(RectTransform rect, float minimum, float maximum)
    {
        if (rect == null)
            return;

        rect.anchorMin = new Vector2(Mathf.Clamp01(minimum), 0f);
        rect.anchorMax = new Vector2(Mathf.Clamp01(maximum), 1f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    private static void PlaySound(SoundID soundId)
    {
        if (SoundManager.I != null && SoundManager.I.HasSound(soundId))
            SoundManager.I.PlaySound(soundId, 0.7f);
    }

    /// <summary>
    /// Blocking also stops the character, so it does not keep moving behind the window.
    /// </summary>
    private static void SetPlayerInputBlocked(bool blocked)
    {
        if (PlayerInputController.I != null)
            PlayerInputController.I.SetBlockInput(blocked, true);

        if (blocked && CharacterMain.I != null)
            CharacterMain.I.Stop();
    }

    /// <summary>
    /// Does nothing; it is passed to UIKeyboardNavigation.Open, so invoking it has no effect on the
    /// minigame.
    /// </summary>
    private static void IgnoreCancel()
    {
    }
}
