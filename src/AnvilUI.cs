/*
 * Connects the anvil to the shared forge minigame window: it supplies the texts, forwards recipe
 * calls to the Anvil, and makes a new AnvilMinigameState for each run. Each frame Advance moves
 * the marker and, when a primary action press is consumed, strikes and reports a hit or miss with
 * sound and status. RefreshView then redraws the marker, target and counters. The run ends once
 * the hits reach the required count, and QualityScore and GetStats read that same state for the
 * results.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The anvil's window: the recipe in CraftUI, then the forging minigame, where each strike (Jump or
/// Interact) on the golden target counts toward the anvil's required hits.
/// </summary>
public sealed class AnvilUI : ForgeMinigameUI<AnvilUI, Anvil>
{
    [Header("Forging")]
    [SerializeField] private RectTransform marker;
    [SerializeField] private RectTransform target;
    [Tooltip("Bar lengths per second.")]
    [SerializeField, Min(0.1f)] private float markerSpeed = 0.8f;
    [SerializeField, Range(0.05f, 0.5f)] private float targetWidth = 0.16f;
    /// <summary>
    /// Subtracted once per miss from the mean precision: a 0.9 mean with two misses at 0.1 gives
    /// 0.7.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float missPenalty = 0.1f;

    /// <summary>
    /// Replaced by PrepareMinigame at each run start; QualityScore, GetStats and RefreshView read
    /// it, so they need a run to have begun.
    /// </summary>
    private AnvilMinigameState state;

    public override string WindowTitle => "НАКОВАЛЬНЯ";
    public override string WindowSubtitle => "Выберите изделие и возьмите металл из хранилища";
    public override string ReadyStatusText => "Бейте E или Space, когда маркер в золотой цели";
    public override string StartButtonText => "НАЧАТЬ КОВКУ";
    protected override ForgeMinigameType MinigameType => ForgeMinigameType.Anvil;
    protected override string ActionTitle => "КОВКА";
    protected override float QualityScore => state.QualityScore;

    protected override IReadOnlyList<CraftRecipe> GetRecipes(Anvil anvil) => anvil.Recipes;
    protected override bool CanStartAt(Anvil anvil, CraftRecipe recipe) => anvil.CanStart(recipe);
    protected override bool TryStartAt(Anvil anvil, CraftRecipe recipe) => anvil.TryStart(recipe);
    protected override bool CompleteAt(Anvil anvil, float qualityScore) => anvil.CompleteCraft(qualityScore);

    protected override void PrepareMinigame()
    {
        // The anvil sets the hit count; AnvilMinigameState raises anything below 1 to 1.
        state = new AnvilMinigameState(Station.SuccessfulHitsRequired, markerSpeed, targetWidth, missPenalty);
        RefreshView();
    }

    protected override bool Advance(float deltaTime)
    {
        // The marker moves before the press is read, so a strike is judged at this frame's
        // position.
        state.Advance(deltaTime);

        if (InputS.ConsumePrimaryActionPressed())
        {
            // The hammer sound plays on every strike; a hit or miss sound follows.
            PlaySound(SoundID.HammerHit);

            if (state.Strike())
            {
                PlaySound(state.IsComplete ? SoundID.AnvilWin : SoundID.AnvilSuccess);
                ShowStatus(state.IsComplete ? "ИЗДЕЛИЕ ВЫКОВАНО!" : "ТОЧНЫЙ УДАР!", GoodColor);
            }
            else
            {
                PlayMistake(SoundID.AnvilFail);
                ShowStatus("ПРОМАХ — бейте, когда маркер в цели", BadColor);
            }
        }

        RefreshView();
        return state.IsComplete;
    }

    protected override List<MinigameResultStat> GetStats() => new List<MinigameResultStat>
    {
        new MinigameResultStat("Точные удары", state.HitCount.ToString()),
        new MinigameResultStat("Промахи", state.MissCount.ToString())
    };

    private void RefreshView()
    {
        SetRange(marker, state.Marker, state.Marker);
        SetRange(target, state.TargetCenter - state.TargetWidth / 2f, state.TargetCenter + state.TargetWidth / 2f);
        ShowCounters($"УДАРЫ  {state.HitCount}/{state.RequiredHits}", $"ПРОМАХИ  {state.MissCount}");
    }
}
