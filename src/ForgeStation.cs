using System.Collections.Generic;
using GamePlay.Interaction;
using UnityEngine;

/// <summary>
/// A forge station's storage work: it holds its recipes, takes a recipe's ingredients from storage
/// when a craft starts and stays busy until CompleteCraft puts the result, with its quality, into
/// storage, counting and putting back ingredients with the anvil's helpers. The minigame that
/// decides the quality runs in the station's window.
/// </summary>
public abstract class ForgeStation : MonoBehaviour, IInteractable
{
    [SerializeField] private List<CraftRecipe> recipes = new List<CraftRecipe>();

    private CraftRecipe activeRecipe;
    private ItemQualityData activeIngredientQuality;

    public IReadOnlyList<CraftRecipe> Recipes => recipes;
    public CraftRecipe ActiveRecipe => activeRecipe;
    public bool IsBusy => activeRecipe != null;
    public abstract bool IsInteractable { get; }
    public abstract string InteractionPrompt { get; }
    /// <summary>
    /// Only recipes made at this station start here.
    /// </summary>
    protected abstract CraftStation Station { get; }

    public abstract bool Interact(GameObject interactor);

    public bool CanStart(CraftRecipe recipe)
    {
        if (IsBusy || recipe == null || recipe.Station != Station || recipe.Result == null
            || !recipes.Contains(recipe) || recipe.Ingredients.Count == 0 || Storage.I == null)
            return false;

        foreach (RecipeIngredient ingredient in recipe.Ingredients)
        {
            if (ingredient.Item == null || ingredient.Amount <= 0)
                return false;
        }

        foreach (KeyValuePair<Item, int> requirement in Anvil.GetIngredientTotals(recipe))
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

        foreach (KeyValuePair<Item, int> requirement in Anvil.GetIngredientTotals(recipe))
        {
            if (!Storage.I.TryRemove(requirement.Key, requirement.Value, out List<ItemQualityData> qualities))
            {
                Anvil.RestoreIngredients(removed);
                return false;
            }

            removed.Add(requirement.Key, qualities);
            ingredientQuality = ingredientQuality.Combine(ItemQualityData.Combine(qualities));
        }

        if (!Storage.I.CanAdd(recipe.Result, 1))
        {
            Anvil.RestoreIngredients(removed);
            return false;
        }

        activeRecipe = recipe;
        activeIngredientQuality = ingredientQuality;
        return true;
    }

    /// <summary>
    /// Puts the result into storage with the ingredients' quality and the minigame's score and
    /// tells the order system of the craft; the station stays busy if it does not fit.
    /// </summary>
    public bool CompleteCraft(float qualityScore)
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
}
