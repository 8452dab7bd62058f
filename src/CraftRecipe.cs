/*
 * Recipe asset that lists the item counts it needs, the item it produces and the station it is
 * crafted at. RecipeIngredient is one serialized item-and-count pair in that list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RecipeIngredient
{
    [SerializeField] private Item _item;
    [SerializeField, Min(1)] private int _amount = 1;

    public Item Item => _item;
    public int Amount => _amount;
}

[CreateAssetMenu(fileName = "Recipe", menuName = "Game/Recipe")]
public class CraftRecipe : ScriptableObject
{
    [SerializeField] private List<RecipeIngredient> _ingredients = new List<RecipeIngredient>();
    [SerializeField] private Item _result;
    [SerializeField] private string objectiveTitle;
    [SerializeField] private CraftStation station;

    public CraftStation Station => station;
    public Item Result => _result;
    /// <summary>
    /// A blank or whitespace-only objective title falls back to the result item's title, so a
    /// result must be assigned when no title is set.
    /// </summary>
    public string ObjectiveTitle => string.IsNullOrWhiteSpace(objectiveTitle)
        ? _result.Title
        : objectiveTitle;
    /// <summary>
    /// Callers get a read-only view of the list that the Inspector edits.
    /// </summary>
    public IReadOnlyList<RecipeIngredient> Ingredients => _ingredients;
}
