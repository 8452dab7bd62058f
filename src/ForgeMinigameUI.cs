using System.Collections;
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using GamePlay;
using TMPro;
using UnityEngine;

/// <summary>
/// What the anvil's, grindstone's and workbench's windows share: the recipe choice in CraftUI, the
/// minigame panel behind its start overlay, the results window, and the quality handed to the
/// station when the results are closed. A subclass runs its minigame in Advance.
/// </summary>
public abstract class ForgeMinigameUI<TSelf, TStation> : Singleton<TSelf>, ICraftUIClient
    where TSelf : ForgeMinigameUI<TSelf, TStation>
    where TStation : Component
{
    protected static readonly Color TextColor = Color.white;
    protected static readonly Color GoodColor = new(0.35f, 0.85f, 0.35f, 1f);
    protected static readonly Color BadColor = new(1f, 0.25f, 0.12f, 1f);
    private static readonly IReadOnlyList<CraftRecipe> NoRecipes = new List<CraftRecipe>();

    [Header("Minigame")]
    [SerializeField] private GameObject minigameWindow;
    [SerializeField] private RectTransform minigamePanel;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text statusText;
    [SerializeField] private TMP_Text progressText;
    [SerializeField] private TMP_Text mistakeText;
    [SerializeField, Min(0f)] private float completionDelay = 0.65f;

    private TStation station;
    private Item resultItem;
    private GameObject startOverlay;
    private bool isPlaying;
    private bool isWaitingForStart;
    private bool waitForRelease;
    private bool isCompleting;

    public IReadOnlyList<CraftRecipe> Recipes => station != null ? GetRecipes(station) : NoRecipes;
    public abstract string WindowTitle { get; }
    public abstract string WindowSubtitle { get; }
    /// <summary>
    /// What to do in the minigame: shown under a recipe that can start and once the run begins.
    /// </summary>
    public abstract string ReadyStatusText { get; }
    public abstract string StartButtonText { get; }
    protected TStation Station => station;
    /// <summary>
    /// The primary action held, once the press that started the run has been let go.
    /// </summary>
    protected bool IsActionHeld => !waitForRelease && InputS.IsPrimaryActionHeld();
    protected abstract ForgeMinigameType MinigameType { get; }
    /// <summary>
    /// The panel's title before the result's name.
    /// </summary>
    protected abstract string ActionTitle { get; }
    protected abstract float QualityScore { get; }

    protected abstract IReadOnlyList<CraftRecipe> GetRecipes(TStation target);
    protected abstract bool CanStartAt(TStation target, CraftRecipe recipe);
    protected abstract bool TryStartAt(TStation target, CraftRecipe recipe);
    protected abstract bool CompleteAt(TStation target, float qualityScore);
    /// <summary>
    /// Sets up a new run for the started recipe and shows it.
    /// </summary>
    protected abstract void PrepareMinigame();
    /// <summary>
    /// Runs a frame of the started minigame; returns true once it is done.
    /// </summary>
    protected abstract bool Advance(float deltaTime);
    protected abstract List<MinigameResultStat> GetStats();

    /// <summary>
    /// Stops what a run leaves going; called when it ends either way.
    /// </summary>
    protected virtual void EndMinigame()
    {
    }

    private void Start()
    {
        startOverlay = MinigameStartOverlay.Create(minigamePanel, titleText);
        minigameWindow.SetActive(false);
    }

    private void Update()
    {
        if (!isPlaying || isCompleting)
            return;

        if (waitForRelease && !InputS.IsPrimaryActionHeld())
            waitForRelease = false;

        if (isWaitingForStart)
        {
            // The key that started the craft must be let go before a press starts the run, and
            // the start press itself is neither a strike nor a hold.
            if (!waitForRelease && InputS.ConsumePrimaryActionPressed())
            {
                isWaitingForStart = false;
                waitForRelease = true;
                MinigameStartOverlay.SetVisible(startOverlay, false);
                ShowStatus(ReadyStatusText, TextColor);
            }

            return;
        }

        // Unscaled time keeps the minigame running while the game's time is scaled.
        if (Advance(Time.unscaledDeltaTime))
            StartCoroutine(Complete());
    }

    protected override void OnDestroy()
    {
        if (CraftUI.I != null)
            CraftUI.I.Close(this);

        ResetSession();
        base.OnDestroy();
    }

    public bool Open(TStation target)
    {
        if (target == null || CraftUI.I == null || isPlaying)
            return false;

        station = target;

        if (CraftUI.I.Open(this))
            return true;

        station = null;
        return false;
    }

    /// <summary>
    /// Closes the recipe window or ends the run of this station; a run ended before its results
    /// leaves the station busy with its ingredients spent.
    /// </summary>
    public void Close(TStation target)
    {
        if (target == null || station != target)
            return;

        if (CraftUI.I != null && CraftUI.I.IsOpenFor(this))
            CraftUI.I.Close(this);
        else
            ResetSession();
    }

    public bool CanStart(CraftRecipe recipe)
    {
        return station != null && CanStartAt(station, recipe);
    }

    public bool TryStart(CraftRecipe recipe)
    {
        return station != null && TryStartAt(station, recipe);
    }

    public void OnCraftStarted(CraftRecipe recipe)
    {
        if (station == null)
            return;

        isPlaying = true;
        isWaitingForStart = true;
        isCompleting = false;
        // The key that confirmed the recipe must be let go before the start press counts.
        waitForRelease = true;
        resultItem = recipe.Result;

        minigameWindow.SetActive(true);
        titleText.text = $"{ActionTitle}: {resultItem.Title}";
        PrepareMinigame();
        ShowStatus("Нажмите E или Space, чтобы начать", TextColor);
        MinigameStartOverlay.SetVisible(startOverlay, true);

        SetPlayerInputBlocked(true);
        // Cancel does nothing during a run: the ingredients are already on the station.
        UIKeyboardNavigation.Open(this, minigameWindow, IgnoreCancel, null, false);
    }

    public void OnCraftUIClosed()
    {
        if (!isPlaying)
            station = null;
    }

    protected void ShowStatus(string text, Color color)
    {
        statusText.text = text;
        statusText.color = color;
    }

    protected void ShowCounters(string progress, string mistakes)
    {
        progressText.text = progress;
        mistakeText.text = mistakes;
    }

    protected static void PlaySound(SoundID soundId)
    {
        if (SoundManager.I != null && SoundManager.I.HasSound(soundId))
            SoundManager.I.PlaySound(soundId);
    }

    protected static void PlayMistake(SoundID soundId)
    {
        PlaySound(soundId);
        GamepadVibration.PlayMinigameShake(0.8f, 0.2f);
    }

    /// <summary>
    /// Stretches a bar's child over the part from minimum to maximum of its width (0..1).
    /// </summary>
    protected static void SetRange(RectTransform rect, float minimum, float maximum)
    {
        if (rect == null)
            return;

        rect.anchorMin = new Vector2(Mathf.Clamp01(minimum), 0f);
        rect.anchorMax = new Vector2(Mathf.Clamp01(maximum), 1f);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// The results are taken at once; the station gets them when the results window is closed.
    /// </summary>
    private IEnumerator Complete()
    {
        isCompleting = true;
        float quality = QualityScore;
        MinigameResultData result = new MinigameResultData(MinigameType, resultItem, quality, GetStats());
        EndMinigame();

        yield return new WaitForSecondsRealtime(completionDelay);

        UIKeyboardNavigation.Close(this);
        minigameWindow.SetActive(false);

        if (MinigameResultWindow.I != null)
            MinigameResultWindow.I.Show(result, () => Finish(quality));
        else
            Finish(quality);
    }

    private void Finish(float qualityScore)
    {
        if (station != null)
            CompleteAt(station, qualityScore);

        ResetSession();
    }

    private void ResetSession()
    {
        StopAllCoroutines();
        UIKeyboardNavigation.Close(this);

        if (minigameWindow != null)
            minigameWindow.SetActive(false);

        MinigameStartOverlay.SetVisible(startOverlay, false);

        if (isPlaying)
        {
            EndMinigame();
            SetPlayerInputBlocked(false);
        }

        station = null;
        resultItem = null;
        isPlaying = false;
        isWaitingForStart = false;
        waitForRelease = false;
        isCompleting = false;
    }

    private static void SetPlayerInputBlocked(bool blocked)
    {
        if (PlayerInputController.I != null)
            PlayerInputController.I.SetBlockInput(blocked, true);

        if (blocked && CharacterMain.I != null)
            CharacterMain.I.Stop();
    }

    private static void IgnoreCancel()
    {
    }
}
