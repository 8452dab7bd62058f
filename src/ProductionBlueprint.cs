using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chain of crafts that makes an order's item, in the order they are done (smelt, forge,
/// assemble, sharpen).
/// </summary>
[CreateAssetMenu(fileName = "Blueprint", menuName = "Game/Production Blueprint")]
public class ProductionBlueprint : ScriptableObject
{
    [SerializeField] private List<CraftRecipe> steps = new List<CraftRecipe>();

    public IReadOnlyList<CraftRecipe> Steps => steps;

    /// <summary>
    /// The first step done at the station, or null when the chain has none there.
    /// </summary>
    public CraftRecipe GetStep(CraftStation station)
    {
        return steps.Find(step => step != null && step.Station == station);
    }
}
