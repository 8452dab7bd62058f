/*
 * Runs the workbench's assembly minigame inside the shared forge minigame window. PrepareMinigame
 * builds a fresh WorkbenchMinigameState from the station. Advance feeds that state the held
 * horizontal direction and returns true once the assembly is complete. EndMinigame stops the
 * tension loop. Sounds, status text and the tension loop change only when the marker crosses the
 * golden area's edge, not on every step spent inside or outside it. The recipe hooks pass straight
 * through to the workbench.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The workbench's window: the recipe in CraftUI, then the assembly minigame, steered with left and
/// right; a tension loop plays while the marker is out of the golden area.
/// </summary>
public sealed class WorkbenchUI : ForgeMinigameUI<WorkbenchUI, Workbench>
{
    [Header("Assembly")]
    [SerializeField] private RectTransform marker;
    [SerializeField] private RectTransform goldenArea;

    /// <summary>
    /// Null until PrepareMinigame runs, and QualityScore, Advance, GetStats and RefreshView all
    /// dereference it, so they depend on that call coming first.
    /// </summary>
    private WorkbenchMinigameState state;
    /// <summary>
    /// True only if StartLoopingSound reported success, so StopTension stops only a loop this
    /// window started.
    /// </summary>
    private bool tensionPlaying;

    public override string WindowTitle => "ВЕРСТАК";
    public override string WindowSubtitle => "Выберите изделие и возьмите детали из хранилища";
    public override string ReadyStatusText => "Держите маркер в золотой области стрелками влево и вправо";
    public override string StartButtonText => "НАЧАТЬ СБОРКУ";
    protected override ForgeMinigameType MinigameType => ForgeMinigameType.Workbench;
    protected override string ActionTitle => "СБОРКА";
    protected override float QualityScore => state.QualityScore;

    protected override IReadOnlyList<CraftRecipe> GetRecipes(Workbench workbench) => workbench.Recipes;
    protected override bool CanStartAt(Workbench workbench, CraftRecipe recipe) => workbench.CanStart(recipe);
    protected override bool TryStartAt(Workbench workbench, CraftRecipe recipe) => workbench.TryStart(recipe);
    protected override bool CompleteAt(Workbench workbench, float qualityScore) => workbench.CompleteCraft(qualityScore);

    protected override void PrepareMinigame()
    {
        state = Station.CreateMinigame();
        RefreshView();
    }

    protected override bool Advance(float deltaTime)
    {
        // Read before the step, so only a crossing triggers feedback: a slip out plays the mistake
        // sound once, not on every step outside.
        bool wasInArea = state.IsInArea;
        // The state clamps the direction to -1..1, so any held value moves the marker at most at
        // marker speed.
        state.Advance(deltaTime, InputS.GetHeldNavigationDirection().x);

        if (wasInArea != state.IsInArea)
        {
            if (state.IsInArea)
            {
                PlaySound(SoundID.WorkbenchZoneEnter);
                StopTension();
                ShowStatus("В ЗОЛОТОЙ ОБЛАСТИ — так держать", GoodColor);
            }
            else
            {
                PlayMistake(SoundID.WorkbenchZoneExit);
                // With no SoundManager, or a false result, the flag stays false and StopTension
                // later leaves the looping sound alone.
                tensionPlaying = SoundManager.I != null && SoundManager.I.StartLoopingSound(SoundID.WorkbenchTensionLoop, 1f, 1f);
                ShowStatus("МАРКЕР ВНЕ ОБЛАСТИ — верните его!", BadColor);
            }
        }

        // Progress grows only while the marker is in the area, so completion always lands in the
        // area, and this status replaces an "in area" one set just above.
        if (state.IsComplete)
        {
            PlaySound(SoundID.WorkbenchWin);
            ShowStatus("ИЗДЕЛИЕ СОБРАНО!", GoodColor);
        }

        RefreshView();
        return state.IsComplete;
    }

    protected override void EndMinigame()
    {
        // Stops a tension loop left running by a slip out that was never recovered.
        StopTension();
    }

    protected override List<MinigameResultStat> GetStats() => new List<MinigameResultStat>
    {
        new MinigameResultStat("Выходы из области", state.MistakeCount.ToString()),
        new MinigameResultStat("Время вне области", $"{state.TimeOutside:0.0} с")
    };

    private void StopTension()
    {
        if (tensionPlaying && SoundManager.I != null)
            SoundManager.I.StopLoopingSound();

        // Cleared even without a SoundManager, so a stale flag can't stop a later loop.
        tensionPlaying = false;
    }

    private void RefreshView()
    {
        // Equal start and end make the marker a single point on the 0..1 bar.
        SetRange(marker, state.Marker, state.Marker);
        // Spans centre ± half width, e.g. centre 0.5 and width 0.2 give 0.4..0.6. Turn targets lie
        // within half a width of each end, so the range stays on 0..1.
        SetRange(goldenArea, state.AreaCenter - state.AreaWidth / 2f, state.AreaCenter + state.AreaWidth / 2f);
        ShowCounters($"СБОРКА  {state.Progress:0.0}/{state.Duration:0.0} СЕК", $"ВЫХОДЫ  {state.MistakeCount}");
    }
}
