/*
 * MinigameRecordStore converts a 0–1 quality score to a whole percent and keeps the best percent
 * per minigame type in PlayerPrefs. Register compares a new score with the stored best, saves it
 * when it wins, and returns a MinigameRecordResult that holds the current percent, the best
 * percent and a new-record flag.
 */
using UnityEngine;

/// <summary>
/// Итог сравнения результата с сохранённым лучшим результатом.
/// </summary>
public readonly struct MinigameRecordResult
{
    public int CurrentPercent { get; }
    public int BestPercent { get; }
    public bool IsNewRecord { get; }

    public MinigameRecordResult(int currentPercent, int bestPercent, bool isNewRecord)
    {
        CurrentPercent = currentPercent;
        BestPercent = bestPercent;
        IsNewRecord = isNewRecord;
    }
}

/// <summary>
/// Рекорды мини-игр, хранятся локально.
/// </summary>
public static class MinigameRecordStore
{
    private const string KeyPrefix = "HeartOfTheForge.MinigameRecord.";

    public static int ToPercent(float qualityScore)
    {
        // Clamps and then rounds. For example, 0.876 gives 88, 1.4 gives 100 and -0.2 gives 0.
        return Mathf.RoundToInt(Mathf.Clamp01(qualityScore) * 100f);
    }

    public static int GetBestPercent(ForgeMinigameType minigameType)
    {
        return PlayerPrefs.GetInt(GetKey(minigameType), 0);
    }

    public static MinigameRecordResult Register(ForgeMinigameType minigameType, float qualityScore)
    {
        string key = GetKey(minigameType);
        int currentPercent = ToPercent(qualityScore);
        bool hadPreviousRecord = PlayerPrefs.HasKey(key);
        int previousBest = PlayerPrefs.GetInt(key, 0);
        // The first result for a type always counts as a record, even at 0%. A tie does not: with
        // a previous best of 70 and a current score of 70, the flag is false and the best stays
        // 70.
        bool isNewRecord = !hadPreviousRecord || currentPercent > previousBest;
        int bestPercent = isNewRecord ? currentPercent : previousBest;

        if (isNewRecord)
        {
            PlayerPrefs.SetInt(key, bestPercent);
            PlayerPrefs.Save();
        }

        return new MinigameRecordResult(currentPercent, bestPercent, isNewRecord);
    }

    public static string GetKey(ForgeMinigameType minigameType)
    {
        // The enum value's name is built into the key, so renaming a member loses its stored
        // record.
        return KeyPrefix + minigameType + ".QualityPercent";
    }
}
