/*
 * MinigameResultStat is a label and value pair for a single line of the results.
 * MinigameResultData bundles the minigame type, the item produced, a quality score clamped to 0–1
 * and the stat lines. Null stats become an empty list, so readers can iterate without a null
 * check.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Визуальная строчка итогов мини-игры.
/// </summary>
public readonly struct MinigameResultStat
{
    public string Label { get; }
    public string Value { get; }

    public MinigameResultStat(string label, string value)
    {
        Label = label;
        Value = value;
    }
}

/// <summary>
/// Данные окна поковки.
/// </summary>
public sealed class MinigameResultData
{
    public ForgeMinigameType MinigameType { get; }
    public Item ResultItem { get; }
    public float QualityScore { get; }
    public IReadOnlyList<MinigameResultStat> Stats { get; }

    public MinigameResultData(ForgeMinigameType minigameType, Item resultItem, float qualityScore,
        IReadOnlyList<MinigameResultStat> stats)
    {
        MinigameType = minigameType;
        ResultItem = resultItem;
        QualityScore = Mathf.Clamp01(qualityScore);
        Stats = stats ?? new List<MinigameResultStat>();
    }
}
