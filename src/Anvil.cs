/*
 * Runs a single-slot crafting station that keeps a recipe list, checks a recipe against the shared
 * Storage, and finishes the craft. The UI reads the recipe list newest-first through a cached
 * reversed copy. TryStart takes the summed ingredients out of Storage, folds their qualities into
 * one value and marks the anvil busy. CompleteCraft adds the result to Storage with that quality
 * plus a forging score, clears the busy state and notifies OrderSystem. CompleteCraft does nothing
 * unless TryStart has succeeded first.
 */
using System.Collections.Generic;

using Core.Foundation;
using Core.Infrastructure.Foundation;

using UnityEngine;

using GamePlay.Interaction;

/// <summary>
/// Этот класс обрабатывает и определяет то, что можно делать на наковальне. Ингридиенты, крафты. Получение предмета.
/// </summary>
public class Anvil : Singleton<Anvil>, IInteractable
{
    [Header("Forging")]
    [SerializeField] private List<CraftRecipe> recipes = new List<CraftRecipe>();
    /// <summary>
    /// Read through SuccessfulHitsRequired, which clamps it to at least 1 even if the serialized
    /// value is lower.
    /// </summary>
    [SerializeField, Min(1)] private int successfulHitsRequired = 5;

    /// <summary>
    /// Holds the recipes in reverse order for Recipes, so recipes added last come first; it is
    /// rebuilt only when the count check below fails.
    /// </summary>
    private readonly List<CraftRecipe> reversedRecipes = new List<CraftRecipe>();

    private CraftRecipe activeRecipe;
    private ItemQualityData activeIngredientQuality;
    /// <summary>
    /// The cache key is only the list count; -1 forces a rebuild on the first read and after
    /// AddRecipe.
    /// </summary>
    private int cachedRecipeCount = -1;

    public IReadOnlyList<CraftRecipe> Recipes
    {
        get
        {
            // For example, recipes [A, B, C] give the view [C, B, A].
            if (cachedRecipeCount != recipes.Count)
                RebuildRecipeView();

            return reversedRecipes;
        }
    }
    public CraftRecipe ActiveRecipe => activeRecipe;
    public int SuccessfulHitsRequired => Mathf.Max(1, successfulHitsRequired);
    public bool IsBusy => activeRecipe != null;
    /// <summary>
    /// Interact relies on this check, which guarantees AnvilUI.I is non-null before it calls Open.
    /// </summary>
    public bool IsInteractable => !IsBusy && AnvilUI.I != null;
    public string InteractionPrompt => "Использовать наковальню";

    private void OnDisable()
    {
        // Closes the UI this anvil opened, so it does not stay open for a disabled station.
        if (AnvilUI.I != null)
            AnvilUI.I.Close(this);
    }

    public bool Interact(GameObject interactor)
    {
        if (!IsInteractable) return false;

        return AnvilUI.I.Open(this);
    }

    public void AddRecipe(CraftRecipe recipe)
    {
        if (recipe == null) return;

        recipes.Add(recipe);
        cachedRecipeCount = -1;
    }

    private void RebuildRecipeView()
    {
        reversedRecipes.Clear();
        for (int i = recipes.Count - 1; i >= 0; i--)
            reversedRecipes.Add(recipes[i]);

        cachedRecipeCount = recipes.Count;
    }

    public bool CanStart(CraftRecipe recipe)
    {
        // Rejects the recipe if a craft is already running, it belongs to another station, or it
        // has no result.
        if (IsBusy || recipe == null || recipe.Station != CraftStation.Anvil || recipe.Result == null)
            return false;

        // Only recipes registered on this anvil can start, and a recipe with no ingredients is
        // refused.
        if (!recipes.Contains(recipe) || recipe.Ingredients.Count == 0) return false;

        if (Storage.I == null) return false;

        foreach (RecipeIngredient ingredient in recipe.Ingredients)
        {
            if (ingredient.Item == null || ingredient.Amount <= 0) return false;
        }

        // Checks summed totals, so duplicate entries such as iron x2 and iron x3 become one
        // Has(iron, 5) check.
        foreach (KeyValuePair<Item, int> requirement in GetIngredientTotals(recipe))
        {
            if (!Storage.I.Has(requirement.Key, requirement.Value))
                return false;
        }

        return true;
    }

    public bool TryStart(CraftRecipe recipe)
    {
        if (!CanStart(recipe))
            return false;

        Dictionary<Item, int> requirements = GetIngredientTotals(recipe);
        Dictionary<Item, List<ItemQualityData>> removedIngredients = new Dictionary<Item, List<ItemQualityData>>();
        ItemQualityData ingredientQuality = default;

        foreach (KeyValuePair<Item, int> requirement in requirements)
        {
            // If any removal fails, every item already removed in this loop is put back before
            // returning false.
            if (!Storage.I.TryRemove(requirement.Key, requirement.Value, out List<ItemQualityData> qualities))
            {
                RestoreIngredients(removedIngredients);
                return false;
            }

            removedIngredients.Add(requirement.Key, qualities);
            // Starts from the default quality and folds in the combined quality of each item's
            // removed units.
            ingredientQuality = ingredientQuality.Combine(ItemQualityData.Combine(qualities));
        }

        // Runs after the ingredients are removed, so room they freed counts. On failure everything
        // is restored and the anvil stays idle.
        if (!Storage.I.CanAdd(recipe.Result, 1))
        {
            RestoreIngredients(removedIngredients);
            return false;
        }

        // From here IsBusy is true, which blocks CanStart and Interact until CompleteCraft
        // succeeds.
        activeRecipe = recipe;
        activeIngredientQuality = ingredientQuality;
        return true;
    }

    public bool CompleteCraft(float qualityScore = 0.65f)
    {
        if (!IsBusy || Storage.I == null)
            return false;

        CraftRecipe completedRecipe = activeRecipe;
        Item result = activeRecipe.Result;
        // The forging score is added as one more sample on top of the ingredient quality. It
        // defaults to 0.65 when no score is passed.
        ItemQualityData resultQuality = activeIngredientQuality.AddSample(qualityScore);

        // If the result cannot be added, the craft stays active so CompleteCraft can be called
        // again later.
        if (!Storage.I.TryAdd(result, 1, resultQuality))
            return false;

        activeRecipe = null;
        activeIngredientQuality = default;

        // The notification is sent only after the item is actually in Storage.
        if (OrderSystem.I != null)
            OrderSystem.I.OnItemCrafted(result, completedRecipe, qualityScore);

        return true;
    }

    internal static Dictionary<Item, int> GetIngredientTotals(CraftRecipe recipe)
    {
        Dictionary<Item, int> requirements = new Dictionary<Item, int>();

        foreach (RecipeIngredient ingredient in recipe.Ingredients)
        {
            // TryGetValue leaves amount at 0 for a new item, so the first entry stores its own
            // Amount.
            requirements.TryGetValue(ingredient.Item, out int amount);
            requirements[ingredient.Item] = amount + ingredient.Amount;
        }

        return requirements;
    }

    internal static void RestoreIngredients(Dictionary<Item, List<ItemQualityData>> ingredients)
    {
        // Returns each item with the exact quality list that TryRemove produced.
        foreach (KeyValuePair<Item, List<ItemQualityData>> ingredient in ingredients)
            Storage.I.TryAdd(ingredient.Key, ingredient.Value);
    }
}
