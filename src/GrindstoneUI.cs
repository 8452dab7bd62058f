/*
 * Connects the grindstone to the shared forge-minigame window. Recipe listing, start and
 * completion go straight to the Grindstone. Each frame, the hold input is fed into a
 * GrindstoneMinigameState, and its changes become sounds, status text and the cursor's rotation.
 * PrepareMinigame must run before Advance, GetStats or QualityScore, since they all read the state
 * it creates.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grindstone's window: the recipe in CraftUI, then the sharpening minigame, held with Jump or
/// Interact or the on-screen hold button.
/// </summary>
public sealed class GrindstoneUI : ForgeMinigameUI<GrindstoneUI, Grindstone>
{
    [Header("Sharpening")]
    [SerializeField] private RectTransform cursor;
    [SerializeField] private GrindstoneHoldButton holdButton;

    private GrindstoneMinigameState state;

    public override string WindowTitle => "ТОЧИЛЬНЫЙ КРУГ";
    public override string WindowSubtitle => "Выберите клинок из хранилища";
    public override string ReadyStatusText => "Держите E или Space в зелёном, отпускайте в красном";
    public override string StartButtonText => "НАЧАТЬ ЗАТОЧКУ";
    protected override ForgeMinigameType MinigameType => ForgeMinigameType.Grindstone;
    protected override string ActionTitle => "ЗАТОЧКА";
    protected override float QualityScore => state.QualityScore;

    protected override IReadOnlyList<CraftRecipe> GetRecipes(Grindstone grindstone) => grindstone.Recipes;
    protected override bool CanStartAt(Grindstone grindstone, CraftRecipe recipe) => grindstone.CanStart(recipe);
    protected override bool TryStartAt(Grindstone grindstone, CraftRecipe recipe) => grindstone.TryStart(recipe);
    /// <summary>
    /// The mistake count travels with the score, so the Grindstone records it only when the result
    /// actually fits into storage.
    /// </summary>
    protected override bool CompleteAt(Grindstone grindstone, float qualityScore) => grindstone.CompleteSharpening(qualityScore, state.MistakeCount);

    protected override void PrepareMinigame()
    {
        // A fresh state for each run resets the angle, hold times, score and counters. The
        // settings are rebuilt from the Grindstone's fields each time they are read.
        state = new GrindstoneMinigameState(Station.MinigameSettings);
        RefreshView();
    }

    protected override bool Advance(float deltaTime)
    {
        // Counts are taken before stepping, so each cue below fires only on the frame its value
        // changes. A red hold kept over many frames raises MistakeCount once, so the miss sound
        // plays once.
        int mistakes = state.MistakeCount;
        int sharpened = state.SharpenedZoneCount;
        bool wasGrinding = state.IsGrinding;

        bool held = IsActionHeld || (holdButton != null && holdButton.IsHeld);
        state.Advance(deltaTime, held);

        if (state.MistakeCount > mistakes)
            PlayMistake(SoundID.GrindstoneMiss);

        if (!wasGrinding && state.IsGrinding)
            PlaySound(SoundID.GrindstoneTouch);

        // Finishing the last zone plays the win sound instead of the normal one.
        if (state.SharpenedZoneCount > sharpened)
            PlaySound(state.IsComplete ? SoundID.GrindstoneWin : SoundID.GrindstoneNormal);

        if (state.IsComplete)
            ShowStatus("КЛИНОК ЗАТОЧЕН!", GoodColor);
        else if (state.CurrentZone == GrindstoneMinigameState.Zone.Green)
            ShowStatus(state.IsGrinding ? "ЗАТОЧКА — держите" : "ЗЕЛЁНАЯ ЗОНА — держите!", state.IsGrinding ? GoodColor : BadColor);
        else if (state.CurrentZone == GrindstoneMinigameState.Zone.Red)
            ShowStatus(held ? "КРАСНАЯ ЗОНА — отпустите!" : "КРАСНАЯ ЗОНА", held ? BadColor : TextColor);
        else
            ShowStatus("ЖЁЛТАЯ ЗОНА", TextColor);

        RefreshView();
        // True once every zone is sharpened; after that the state ignores further Advance calls.
        return state.IsComplete;
    }

    protected override void EndMinigame()
    {
        if (holdButton != null)
            holdButton.ResetHold();
    }

    protected override List<MinigameResultStat> GetStats() => new List<MinigameResultStat>
    {
        new MinigameResultStat("Всего ошибок", state.MistakeCount.ToString()),
        new MinigameResultStat("Пропуски зелёного", state.MissedGreenCount.ToString()),
        new MinigameResultStat("Заточка в красном", state.RedMistakeCount.ToString())
    };

    private void RefreshView()
    {
        if (cursor != null)
            cursor.localEulerAngles = new Vector3(0f, 0f, -state.Angle);

        ShowCounters($"ЗАТОЧЕНО  {state.SharpenedZoneCount}/{state.ZoneCount}", $"ОШИБКИ  {state.MistakeCount}");
    }
}
