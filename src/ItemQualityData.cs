/*
 * Quality is kept as a running total of scores and a sample count. Combining two values adds both
 * parts, and Score divides them to give the mean, clamped to 0..1. Values can be folded from a
 * list or grown one sample at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Итог качества предмета. Сумма оценок и их число позволяют объединять
/// оценки, не храня всю историю, и вычислять среднюю оценку.
/// </summary>
[Serializable]
public struct ItemQualityData
{
    [SerializeField] private float scoreTotal;
    [SerializeField] private int sampleCount;

    public float ScoreTotal => scoreTotal;
    public int SampleCount => sampleCount;
    public bool HasValue => sampleCount > 0;

    /// <summary>
    /// Example: a total of 1.5 over 2 samples gives 0.75. With no samples the score is 0, so no
    /// division by zero happens.
    /// </summary>
    public float Score => HasValue
        ? Mathf.Clamp01(scoreTotal / sampleCount)
        : 0f;

    public ItemQualityData(float scoreTotal, int sampleCount)
    {
        // Negative totals and counts are raised to zero, and default(ItemQualityData) is an empty
        // record.
        this.scoreTotal = Mathf.Max(0f, scoreTotal);
        this.sampleCount = Mathf.Max(0, sampleCount);
    }

    public static ItemQualityData FromScore(float score) =>
        new(Mathf.Clamp01(score), 1);

    public static ItemQualityData Combine(
        IReadOnlyList<ItemQualityData> qualities)
    {
        // Starting from the empty value means a null or empty list gives HasValue false.
        var result = default(ItemQualityData);
        if (qualities == null)
            return result;

        foreach (var quality in qualities)
            result = result.Combine(quality);
        return result;
    }

    public ItemQualityData AddSample(float score) =>
        Combine(FromScore(score));

    public ItemQualityData Combine(ItemQualityData other) =>
        new(scoreTotal + other.scoreTotal, sampleCount + other.sampleCount);
}
