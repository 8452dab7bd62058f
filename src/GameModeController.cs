using System.Collections.Generic;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using GamePlay;
using UnityEngine;

/// <summary>
/// Which area the player is in: the forge on the surface or the mine below it. The player is in
/// the mine while below the mine entrance. A run lasts from going down to coming up: it tracks the
/// depth reached and ends with the run summary.
/// </summary>
public class GameModeController : SingletonMono<GameModeController>
{
    private const float MusicFadeDuration = 0.5f;

    [SerializeField] private Transform mineEntrance;

    private int runDepth;
    private int maxDepth;
    private int shownDepth = -1;
    private bool rescuing;

    public StateMachine<AreaMode> Area { get; } = new StateMachine<AreaMode>(AreaMode.Surface);

    private void Start()
    {
        Area.Changed += OnAreaChanged;
        PlayAreaAudio(Area.State);
    }

    private void Update()
    {
        CharacterMain player = Singleton<CharacterMain>.I;
        if (player == null || mineEntrance == null)
            return;

        Area.Set(player.transform.position.y < mineEntrance.position.y ? AreaMode.Mine : AreaMode.Surface);
        if (!Area.Is(AreaMode.Mine))
            return;

        UpdateDepth(player);
    }

    /// <summary>
    /// Carries the player from the mine to the rescue point on the surface; refused outside the
    /// mine. A rescue ends the run without its summary: the bag stays as it is.
    /// </summary>
    public bool RescueFromMine(Transform rescuePoint)
    {
        CharacterMain player = Singleton<CharacterMain>.I;
        if (!Area.Is(AreaMode.Mine) || player == null || rescuePoint == null)
            return false;

        CharacterActions.I.Stop();
        player.transform.position = rescuePoint.position;
        rescuing = true;
        Area.Set(AreaMode.Surface);
        rescuing = false;
        return true;
    }

    private void UpdateDepth(CharacterMain player)
    {
        int depth = Mathf.Max(0, Mathf.RoundToInt(mineEntrance.position.y - player.transform.position.y));
        runDepth = Mathf.Max(runDepth, depth);
        if (depth == shownDepth)
            return;

        shownDepth = depth;
        Singleton<HUD>.I.SetDepth(depth);
    }

    private void OnAreaChanged(AreaMode previous, AreaMode current)
    {
        PlayAreaAudio(current);
        HUD hud = Singleton<HUD>.I;
        if (current == AreaMode.Mine)
        {
            runDepth = 0;
            shownDepth = -1;
            hud.ShowDepth();
            hud.ShowMineRescue();
            return;
        }

        hud.HideDepth();
        hud.HideMineRescue();
        if (!rescuing)
            ShowRunSummary(hud);
    }

    private void ShowRunSummary(HUD hud)
    {
        var collected = new Dictionary<Item, int>();
        foreach (Inventory.Stack stack in SingletonMono<Inventory>.I.Stacks)
        {
            collected.TryGetValue(stack.item, out int amount);
            collected[stack.item] = amount + stack.amount;
        }

        bool isNewRecord = runDepth > maxDepth;
        maxDepth = Mathf.Max(maxDepth, runDepth);
        hud.ShowMineRunSummary(collected, runDepth, maxDepth, isNewRecord);
    }

    private static void PlayAreaAudio(AreaMode area)
    {
        if (SoundManager.I == null)
            return;

        bool mine = area == AreaMode.Mine;
        SoundManager.I.PlayMusic(mine ? SoundID.MusicMine : SoundID.MusicForge, MusicFadeDuration);
        SoundManager.I.PlayAmbience(mine ? SoundID.AmbienceMine : SoundID.AmbienceForge, MusicFadeDuration);
    }
}
