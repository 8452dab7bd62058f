/*
 * Editor-created asset describing one order: the item to make, the production blueprint for it and
 * how many are needed, plus an item reward with its count and a money reward. Values are set in
 * the Inspector and exposed through read-only properties.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Order", menuName = "Game/Order")]
public class CraftOrder : ScriptableObject
{
    [Header("Order")] [SerializeField] private string title;
    [SerializeField] private Item result;
    [SerializeField] private ProductionBlueprint production;
    /// <summary>
    /// The Min attribute clamps only what is typed in the Inspector. The amount starts at 1.
    /// </summary>
    [SerializeField, Min(1)] private int amount = 1;

    [Header("Reward")] [SerializeField] private Item reward;
    [SerializeField, Min(1)] private int rewardAmount = 1;
    /// <summary>
    /// The money reward may be zero, unlike the two counts, which are held at 1 or more.
    /// </summary>
    [SerializeField, Min(0)] private int moneyReward;

    public string Title => title;
    public Item Result => result;
    public ProductionBlueprint Production => production;
    public int Amount => amount;
    public Item Reward => reward;
    public int RewardAmount => rewardAmount;
    public int MoneyReward => moneyReward;
}
