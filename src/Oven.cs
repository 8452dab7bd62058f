using System.Collections.Generic;
using GamePlay.Interaction;
using UnityEngine;

/// <summary>
/// The smelting oven: holds its recipes, takes a recipe's ingredients from storage when a smelt
/// starts and stays busy until CompleteSmelting puts the result, with its quality, into storage.
/// The bellows minigame that decides the quality runs in OvenUI.
/// </summary>
[DisallowMultipleComponent]
public class Oven : MonoBehaviour, IInteractable
{
    [SerializeField] private List<CraftRecipe> recipes = new List<CraftRecipe>();
    [SerializeField] private OvenMinigameSettings minigameSettings;

    private CraftRecipe activeRecipe;
    private ItemQualityData activeIngredientQuality;

    public IReadOnlyList<CraftRecipe> Recipes => recipes;
    public CraftRecipe ActiveRecipe => activeRecipe;
    public OvenMinigameSettings MinigameSettings => minigameSettings;
    public bool IsBusy => activeRecipe != null;
    /// <summary>
    /// A busy oven stays usable: using it returns to its smelt.
    /// </summary>
    public bool IsInteractable => OvenUI.I != null;
    public string InteractionPrompt => IsBusy ? "Вернуться к плавке" : "Использовать печь";

    public bool Interact(GameObject interactor)
    {
        return IsInteractable && OvenUI.I.Open(this);
    }

    private void OnDisable()
    {
        if (OvenUI.I != null)
            OvenUI.I.Close(this);
    }

    public bool CanStart(CraftRecipe recipe)
    {
        if (IsBusy || recipe == null || recipe.Station != CraftStation.Oven || recipe.Result == null
            || !recipes.Contains(recipe) || recipe.Ingredients.Count == 0 || Storage.I == null)
            return false;

        foreach (RecipeIngredient ingredient in recipe.Ingredients)
        {
            if (ingredient.Item == null || ingredient.Amount <= 0)
                return false;
        }

        foreach (KeyValuePair<Item, int> requirement in GetIngredientTotals(recipe))
        {
            if (!Storage.I.Has(requirement.Key, requirement.Value))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Takes the ingredients out of storage, keeping their combined quality for the result; puts
    /// them back if any is missing or the result would not fit.
    /// </summary>
    public bool TryStart(CraftRecipe recipe)
    {
        if (!CanStart(recipe))
            return false;

        Dictionary<Item, List<ItemQualityData>> removed = new Dictionary<Item, List<ItemQualityData>>();
        ItemQualityData ingredientQuality = default;

        foreach (KeyValuePair<Item, int> requirement in GetIngredientTotals(recipe))
        {
            if (!Storage.I.TryRemove(requirement.Key, requirement.Value, out List<ItemQualityData> qualities))
            {
                RestoreIngredients(removed);
                return false;
            }

            removed.Add(requirement.Key, qualities);
            ingredientQuality = ingredientQuality.Combine(ItemQualityData.Combine(qualities));
        }

        if (!Storage.I.CanAdd(recipe.Result, 1))
        {
            RestoreIngredients(removed);
            return false;
        }

        activeRecipe = recipe;
        activeIngredientQuality = ingredientQuality;
        return true;
    }

    /// <summary>
    /// Puts the result into storage with the ingredients' quality and the minigame's score; the
    /// oven stays busy if it does not fit.
    /// </summary>
    public bool CompleteSmelting(float qualityScore)
    {
        if (!IsBusy || Storage.I == null)
            return false;

        CraftRecipe completedRecipe = activeRecipe;

        if (!Storage.I.TryAdd(completedRecipe.Result, 1, activeIngredientQuality.AddSample(qualityScore)))
            return false;

        activeRecipe = null;
        activeIngredientQuality = default;

        if (OrderSystem.I != null)
            OrderSystem.I.OnItemCrafted(completedRecipe.Result, completedRecipe, qualityScore);

        return true;
    }

    private static Dictionary<Item, int> GetIngredientTotals(CraftRecipe recipe)
    {
        Dictionary<Item, int> totals = new Dictionary<Item, int>();

        foreach (RecipeIngredient ingredient in recipe.Ingredients)
        {
            totals.TryGetValue(ingredient.Item, out int amount);
            totals[ingredient.Item] = amount + ingredient.Amount;
        }

        return totals;
    }

    private static void RestoreIngredients(Dictionary<Item, List<ItemQualityData>> ingredients)
    {
        foreach (KeyValuePair<Item, List<ItemQualityData>> ingredient in ingredients)
            Storage.I.TryAdd(ingredient.Key, (IReadOnlyList<ItemQualityData>)ingredient.Value);
    }
}
