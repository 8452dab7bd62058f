using System;
using System.Collections.Generic;

/// <summary>
/// Works out, from a blueprint, how many crafts each step needs and how much of each raw material
/// they take, counting intermediate items the player already owns.
/// </summary>
public static class ProductionPlanner
{
    public static ProductionPlan Build(ProductionBlueprint blueprint, Item result, int amount, Func<Item, int> getOwned)
    {
        if (blueprint == null || result == null || amount <= 0 || FindProducer(blueprint, result) == null)
            return new ProductionPlan(false, new List<ProductionRequirement>(), new List<ProductionStep>());

        var needed = new Dictionary<Item, int> { [result] = amount };
        var crafts = new Dictionary<CraftRecipe, int>();
        var rawOrder = new List<Item>();

        // Steps run in order, so walking them backwards meets each item's demand before its
        // ingredients are counted.
        for (int i = blueprint.Steps.Count - 1; i >= 0; i--)
        {
            CraftRecipe recipe = blueprint.Steps[i];
            if (recipe == null || recipe.Result == null)
                continue;

            needed.TryGetValue(recipe.Result, out int demand);
            // The ordered item itself is always made in full; owned intermediates are used first.
            int owned = recipe.Result == result ? 0 : getOwned(recipe.Result);
            int count = Math.Max(0, demand - owned);
            crafts[recipe] = count;

            foreach (RecipeIngredient ingredient in recipe.Ingredients)
            {
                needed.TryGetValue(ingredient.Item, out int current);
                needed[ingredient.Item] = current + count * ingredient.Amount;
                if (FindProducer(blueprint, ingredient.Item) == null && !rawOrder.Contains(ingredient.Item))
                    rawOrder.Insert(0, ingredient.Item);
            }
        }

        var rawMaterials = rawOrder.ConvertAll(item => new ProductionRequirement(item, needed[item], getOwned(item)));
        var steps = new List<ProductionStep>();
        foreach (CraftRecipe recipe in blueprint.Steps)
        {
            if (recipe != null && crafts.TryGetValue(recipe, out int count))
                steps.Add(new ProductionStep(recipe, count));
        }

        return new ProductionPlan(true, rawMaterials, steps);
    }

    private static CraftRecipe FindProducer(ProductionBlueprint blueprint, Item item)
    {
        foreach (CraftRecipe recipe in blueprint.Steps)
        {
            if (recipe != null && recipe.Result == item)
                return recipe;
        }

        return null;
    }
}

public sealed class ProductionPlan
{
    public ProductionPlan(bool isValid, IReadOnlyList<ProductionRequirement> rawMaterials, IReadOnlyList<ProductionStep> steps)
    {
        IsValid = isValid;
        RawMaterials = rawMaterials;
        Steps = steps;
    }

    /// <summary>
    /// False when there is no blueprint, no item, nothing to make, or no step makes the item.
    /// </summary>
    public bool IsValid { get; }
    public IReadOnlyList<ProductionRequirement> RawMaterials { get; }
    public IReadOnlyList<ProductionStep> Steps { get; }
}

public sealed class ProductionRequirement
{
    public ProductionRequirement(Item item, int required, int owned)
    {
        Item = item;
        Required = required;
        Owned = owned;
    }

    public Item Item { get; }
    public int Required { get; }
    public int Owned { get; }
    public bool IsSatisfied => Owned >= Required;
}

public sealed class ProductionStep
{
    public ProductionStep(CraftRecipe recipe, int requiredCrafts)
    {
        Recipe = recipe;
        RequiredCrafts = requiredCrafts;
    }

    public CraftRecipe Recipe { get; }
    public int RequiredCrafts { get; }
}
