/*
 * Models an active craft order. ActiveOrder builds its objectives from a ProductionPlanner plan:
 * raw materials first, then crafting steps with a positive count, or a single result objective
 * when both are empty. It tracks progress through SetProgress and through objective refreshes. It
 * averages the quality scores of crafts whose recipe belongs to the order's production chain into
 * a tier that scales the money reward. CraftQualityUtility maps scores to tiers, and tiers to
 * labels, hex colours and multipliers.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CraftQualityUtility
{
    public const float DefaultScore = 0.65f;

    /// <summary>
    /// The score is clamped first, so out-of-range values map to the end tiers. Example: 0.65 (the
    /// default) gives Standard, and exactly 0.70 gives Fine.
    /// </summary>
    public static CraftQuality FromScore(float score)
    {
        score = Mathf.Clamp01(score);
        if (score < 0.45f) return CraftQuality.Rough;
        if (score < 0.70f) return CraftQuality.Standard;
        if (score < 0.90f) return CraftQuality.Fine;
        return CraftQuality.Masterwork;
    }

    public static string GetDisplayName(this CraftQuality quality) => quality switch
    {
        CraftQuality.Rough => "ГРУБОЕ",
        CraftQuality.Standard => "НАДЁЖНОЕ",
        CraftQuality.Fine => "ОТЛИЧНОЕ",
        CraftQuality.Masterwork => "ШЕДЕВР",
        _ => "НАДЁЖНОЕ",
    };
    public static string GetColor(this CraftQuality quality) => quality switch
    {
        CraftQuality.Rough => "#EB5757",
        CraftQuality.Standard => "#F2C94C",
        CraftQuality.Fine => "#6FCF97",
        CraftQuality.Masterwork => "#56CCF2",
        _ => "#F2C94C",
    };

    public static float GetRewardMultiplier(this CraftQuality quality) => quality switch
    {
        CraftQuality.Rough => 0.75f,
        CraftQuality.Standard => 1f,
        CraftQuality.Fine => 1.25f,
        CraftQuality.Masterwork => 1.5f,
        _ => 1f,
    };
}

public sealed class OrderObjective
{
    /// <summary>
    /// Counts how many crafts of this objective's recipe Refresh has seen.
    /// </summary>
    int crafted;

    public Item Item { get; }
    public int Required { get; }
    public int Progress { get; private set; }
    public bool IsComplete => Progress >= Required;
    public CraftRecipe Recipe { get; }

    public string Title => Recipe != null
        ? Recipe.ObjectiveTitle
        : Item.CollectionObjectiveTitle;

    public OrderObjective(Item item, int required, CraftRecipe recipe = null) =>
        (Item, Required, Recipe) = (item, required, recipe);

    /// <summary>
    /// Once complete, the objective is frozen and stops counting crafts. Example: Required 3, owned
    /// 1, crafted 2 gives progress 2; owned 5 is clamped to 3. Returns true only when Progress
    /// changed.
    /// </summary>
    public bool Refresh(int owned, CraftRecipe craftedRecipe = null)
    {
        if (IsComplete) return false;
        if (Recipe != null && Recipe == craftedRecipe) crafted++;
        int progress = Mathf.Clamp(Mathf.Max(owned, crafted), 0, Required);
        if (Progress == progress) return false;
        Progress = progress;
        return true;
    }
}

public class ActiveOrder
{
    readonly List<OrderObjective> objectives = new();
    float qualityTotal;
    int qualitySamples;

    public IReadOnlyList<OrderObjective> Objectives => objectives;

    public CraftOrder Order { get; }
    public OrderType Type { get; }
    public int Progress { get; private set; }
    public int Remaining => Mathf.Max(0, Order.Amount - Progress);
    public bool IsReady => Progress >= Order.Amount;
    public int QualitySamples => qualitySamples;
    public bool WasDebugCompleted { get; internal set; }
    /// <summary>
    /// Example: samples 0.9 and 0.5 average to 0.7, which is Fine at ×1.25, so a base reward of 100
    /// becomes 125. With no samples the default score gives Standard at ×1.
    /// </summary>
    public float QualityScore => qualitySamples > 0 ? qualityTotal / qualitySamples : CraftQualityUtility.DefaultScore;
    public CraftQuality Quality => CraftQualityUtility.FromScore(QualityScore);
    public int MoneyReward => Mathf.RoundToInt(Order.MoneyReward * Quality.GetRewardMultiplier());

    public ActiveOrder(CraftOrder order, OrderType type)
    {
        Order = order;
        Type = type;

        // Owned amounts are treated as 0, so the plan covers the full amount from scratch.
        ProductionPlan plan = ProductionPlanner.Build(
            order.Production,
            order.Result,
            order.Amount,
            _ => 0);

        foreach (ProductionRequirement requirement in plan.RawMaterials)
        {
            objectives.Add(new OrderObjective(requirement.Item, requirement.Required));
        }

        foreach (ProductionStep step in plan.Steps)
        {
            if (step.RequiredCrafts <= 0) continue;
            objectives.Add(new OrderObjective(step.Recipe.Result,
                step.RequiredCrafts, step.Recipe));
        }

        if (objectives.Count == 0)
        {
            objectives.Add(new OrderObjective(order.Result, order.Amount));
        }
    }

    public bool RefreshObjectives(System.Func<Item, int> getOwnedAmount,
        CraftRecipe craftedRecipe = null)
    {
        bool changed = false;
        foreach (OrderObjective objective in objectives)
            changed |= objective.Refresh(getOwnedAmount(objective.Item), craftedRecipe);
        return changed;
    }

    public bool SetProgress(int progress)
    {
        progress = Mathf.Clamp(progress, 0, Order.Amount);
        if (Progress == progress) return false;
        Progress = progress;
        return true;
    }

    /// <summary>
    /// Only recipes listed in Order.Production.Steps add a sample; scores are clamped to 0–1 before
    /// averaging.
    /// </summary>
    public bool RecordCraftQuality(CraftRecipe recipe, float qualityScore)
    {
        if (recipe == null || Order.Production == null) return false;
        bool belongsToChain = false;
        foreach (CraftRecipe step in Order.Production.Steps)
            if (step == recipe) { belongsToChain = true; break; }
        if (!belongsToChain) return false;
        qualityTotal += Mathf.Clamp01(qualityScore);
        qualitySamples++;
        return true;
    }
}
